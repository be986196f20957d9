namespace Welneza.Rpc.Wcf.Configuration
{
    public class ServerBase
    {
        public string Id { get; set; }

        /// <summary>
        /// Ends with '/'; may hold "{env:NAME}" placeholders.
        /// </summary>
        public string BaseUri { get; set; }
    }
}
