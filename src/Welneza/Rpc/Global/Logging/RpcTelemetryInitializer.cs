using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Welneza.Common.Utility.Helpers;
using Welneza.Evbelio.Protocol.Utility;
using Welneza.Rpc.Global.Configuration;
using Welneza.Rpc.Global.Helpers;

namespace Welneza.Rpc.Global.Logging {
    public class RpcTelemetryInitializer : ITelemetryInitializer {
        /// <summary>
        /// Entry assembly data is read once per initializer instance. A host without an entry
        /// assembly gets the one that AssemblyHelper finds in its place.
        /// </summary>
        private readonly AssemblyName _assemblyName = AssemblyHelper.GetEntryAssembly().GetName();
        private readonly FileVersionInfo _assemblyVersion = FileVersionInfo.GetVersionInfo(AssemblyHelper.GetEntryAssembly().Location);
        private readonly IHardwareIdProvider _hardwareIdProvider = new HardwareIdProvider();
        private readonly string _hostName = Environment.MachineName;

        /// <summary>
        /// Each field is filled only when empty, so values already set on the telemetry are never
        /// overwritten.
        /// </summary>
        public void Initialize(ITelemetry telemetry) {
            // software version is not send in telemetry (for some reason), it only uses the build number. This way, we can set the correct software version
            if (string.IsNullOrEmpty(telemetry.Context.Component.Version)) {
                telemetry.Context.Component.Version = this._assemblyVersion.ProductVersion;
            }

            if (string.IsNullOrEmpty(telemetry.Context.Cloud.RoleName)) {
                telemetry.Context.Cloud.RoleName = this._assemblyName.Name;
            }

            if (string.IsNullOrEmpty(telemetry.Context.Cloud.RoleInstance)) {
                telemetry.Context.Cloud.RoleInstance = this._hostName;
            }

            // NodeName is set alongside RoleInstance so that both carry the same machine name.
            if (string.IsNullOrEmpty(telemetry.Context.GetInternalContext().NodeName)) {
                telemetry.Context.GetInternalContext().NodeName = this._hostName;
            }

            if (string.IsNullOrEmpty(telemetry.Context.Device.OperatingSystem)) {
                telemetry.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
            }

            // Customer and system identity are attached only to exception, request and
            // availability items, which keeps trace and event payloads small.
            if (telemetry is ExceptionTelemetry || telemetry is RequestTelemetry || telemetry is AvailabilityTelemetry ) {
                
                var props = telemetry.Context.GlobalProperties;
                // These use Add, not the indexer, so a key that is already present throws.
                props.Add("CustomerName", SystemSettings.Global.CustomerName);
                props.Add("SystemName", SystemSettings.Global.SystemName);
                props.Add("SystemType", SystemSettings.Global.SystemType.ToString());
                props.Add("HardwareId", this._hardwareIdProvider.HardwareId.ToString("D"));
            }
        }
    }
}
