using System.Runtime.InteropServices;

using log4net.Appender;

namespace log4net.Repository
{
    /// <summary>
    /// Basic configuration interface
    /// </summary>
    /// <remarks>
    /// <para>
    /// Interface used by basic configurator to configure the 
    /// <see cref="ILoggerRepository"/> with a simple default 
    /// configuration.
    /// </para>
    /// </remarks>
    [ComVisible(false)]
    public interface IBasicRepositoryConfigurator
    {
		/// <summary>
		/// Initialize the repository using the specified appender.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Configure the repository to route all logging events to the 
		/// specified appender.
		/// </para>
		/// </remarks>
		void Configure(IAppender appender);

		/// <summary>
		/// Initialize the repository using the specified appenders.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Configure the repository to route all logging events to the 
		/// specified appenders.
		/// </para>
		/// </remarks>
		void Configure(params IAppender[] appenders);
    }

    /// <summary>
    /// Configure repository using XML
    /// </summary>
    /// <remarks>
    /// <para>
    /// Interface used by Xml configurator to configure the 
    /// <see cref="ILoggerRepository"/>.
    /// </para>
    /// </remarks>
	[ComVisible(false)]
	public interface IXmlRepositoryConfigurator
	{
        /// <summary>
        /// Initialize the repository using the system configuration
        /// </summary>
        /// <param name="element">the element containing the root of the config</param>
        void Configure(System.Xml.XmlElement element);
	}
}
