/*
 * Fills gaps in Application Insights telemetry context before it is sent. Component version and
 * role name come from the entry assembly, while role instance and node name come from the machine
 * name. Client IP and user agent are copied from the item's own properties. Each field is set only
 * when it is still null or empty, so values set earlier are kept.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Welneza.Common.Utility.Helpers;
using System;
using System.Reflection;

namespace Welneza.Evbelio.Common
{
    /// <summary>
    /// Add custom Evbelio properties to Application Insights telemetery
    /// </summary>
    public class EvbelioTelemetryInitializer : ITelemetryInitializer
    {
        #region Privates
        /// <summary>
        /// Read once per initializer instance; a null assembly version leaves Component.Version
        /// null.
        /// </summary>
        readonly AssemblyName _assemblyName = AssemblyHelper.GetEntryAssembly().GetName();
        readonly string _hostName = Environment.MachineName;
        #endregion

        #region Implementation of ITelemetryInitializer
        public void Initialize(ITelemetry telemetry)
        {
            if (string.IsNullOrEmpty(telemetry.Context.Component.Version))
                telemetry.Context.Component.Version = _assemblyName.Version?.ToString();

            if (string.IsNullOrEmpty(telemetry.Context.Cloud.RoleName))
                telemetry.Context.Cloud.RoleName = _assemblyName.Name;

            if (string.IsNullOrEmpty(telemetry.Context.Cloud.RoleInstance))
                telemetry.Context.Cloud.RoleInstance = _hostName;

            if (string.IsNullOrEmpty(telemetry.Context.GetInternalContext().NodeName))
                telemetry.Context.GetInternalContext().NodeName = _hostName;

            // Only telemetry items with a Properties dictionary can carry the RemoteIP and
            // UserAgent keys; other items skip this step.
            var telemetryWithProps = telemetry as ISupportProperties;
            if (telemetryWithProps != null)
            {
                string remoteIp;
                // A missing RemoteIP key leaves Location.Ip as it was.
                if (string.IsNullOrEmpty(telemetry.Context.Location.Ip) && telemetryWithProps.Properties.TryGetValue("RemoteIP", out remoteIp))
                {
                    telemetry.Context.Location.Ip = remoteIp;
                }

                string userAgent;
                if (string.IsNullOrEmpty(telemetry.Context.User.UserAgent) && telemetryWithProps.Properties.TryGetValue("UserAgent", out userAgent))
                {
                    telemetry.Context.User.UserAgent = userAgent;
                }
            }
        }
        #endregion
    }
}
