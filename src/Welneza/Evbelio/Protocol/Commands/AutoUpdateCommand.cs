/*
 * Asks the server for the releases of one application at a given update URL, optionally allowing
 * delta updates, and collects one PatchInfo per release element of the response. The three request
 * settings go through SetWhenNotExecuting, so they can only change while the command is not
 * executing. Patches is cleared each time the request is built and refilled by ProcessResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    public class AutoUpdateCommand : BasePortalCommand
    {
        /// <summary>
        /// Cleared when the request is built and filled only by ProcessResponse, so it holds the
        /// releases of the latest run.
        /// </summary>
        public IList<PatchInfo> Patches { get; } = new List<PatchInfo>();

        /// <summary>
        /// Defaults to true and is sent as allow-delta.
        /// </summary>
        private bool _allowDelta = true;
        private string _updateUrl;
        private string _application;

        public string UpdateUrl
        {
            get => _updateUrl;
            // Throws InvalidOperationException once CreateCommandAsync has marked the command as
            // executing.
            set => _updateUrl = SetWhenNotExecuting(value);
        }

        public string Application
        {
            get => _application;
            set => _application = SetWhenNotExecuting(value);
        }

        public bool AllowDelta
        {
            get => _allowDelta;
            set => _allowDelta = SetWhenNotExecuting(value);
        }

        protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            // Both values are checked before Patches is cleared, so a null or empty value throws
            // and the earlier results stay in place.
            if (string.IsNullOrEmpty(UpdateUrl))
            {
                throw new InvalidOperationException("Update URL not set.");
            }

            if (string.IsNullOrEmpty(Application))
            {
                throw new InvalidOperationException("Update application not set.");
            }

            // Without this clear, a second run would append its releases to those of the first.
            Patches.Clear();

            var xmlCommand = EvbelioCommandHelper.CreateCommand("AutoUpdate");
            EvbelioCommandHelper.AddAttribute(xmlCommand, "allow-delta", AllowDelta);
            EvbelioCommandHelper.AddAttribute(xmlCommand, "update-url", UpdateUrl);
            EvbelioCommandHelper.AddAttribute(xmlCommand, "application", Application);
            return Task.FromResult(xmlCommand);
        }

        protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
        {
            // Adds one PatchInfo per release element, in document order; no release elements
            // leaves the list empty.
            foreach (XmlNode patchNode in EvbelioCommandHelper.GetChildElementsFromNode(xmlResponse, "release"))
            {
                var version = EvbelioCommandHelper.GetStringFromNode(patchNode, "version");
                Patches.Add(new PatchInfo(version));
            }
        }

        public class PatchInfo
        {
            public string Version { get; }

            public PatchInfo(string version)
            {
                Version = version;
            }
        }
    }
}
