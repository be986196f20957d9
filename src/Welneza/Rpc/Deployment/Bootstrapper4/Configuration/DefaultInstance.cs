namespace Welneza.Rpc.Deployment.Bootstrapper4.Configuration
{
    /// <summary>
    /// The instance started last, started again without asking.
    /// </summary>
    public class DefaultInstance
    {
        public Server Server { get; set; }

        /// <summary>
        /// The instance's description (InstanceInfo.Description).
        /// </summary>
        public string Instance { get; set; }
    }
}
