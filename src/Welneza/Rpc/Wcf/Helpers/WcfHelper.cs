/*
 * Resolves the address and binding of a remote service from agent and server configuration.
 * GetServiceConfiguration finds the agent by a name derived from the interface type and picks the
 * server group named by ServerGroup, falling back to the agent's own server. It expands {env:NAME}
 * placeholders in the base URI and appends the agent id. The binding comes from the interface's
 * DefaultBindingAttribute, with long timeouts when UseWcfDebugging is set.
 */
using Welneza.Common.Utility.Helpers;
using Welneza.Rpc.Wcf.Bindings;
using Welneza.Rpc.Wcf.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;

namespace Welneza.Rpc.Wcf.Helpers;

public static class WcfHelper
{
    static WcfHelper()
    {
        DefaultServerCertificateValidationMode = X509CertificateValidationMode.ChainTrust;
        // Until replaced, the validator returns false for every certificate.
        DefaultServerCertificateValidator = certificate => false;
    }

    /// <summary>
    /// Read once, when the class is first used, from the DeploymentGroup environment variable; null
    /// or empty means the agent's own server is used.
    /// </summary>
    public static string ServerGroup { get; set; } = Environment.GetEnvironmentVariable("DeploymentGroup");

    public static X509CertificateValidationMode DefaultServerCertificateValidationMode { get; set; }

    public static ValidateServerCertificateDelegate DefaultServerCertificateValidator { get; set; }

    public static bool UseWcfDebugging { get; set; } = false;

    public static string GetWcfAgentId(Type interfaceType)
    {
        // The type's name is cut after its last dot and its first character is dropped, so
        // "IOrder" gives "Order". An empty name throws in Substring(1).
        return interfaceType.Name.Substring(interfaceType.Name.LastIndexOf('.') + 1).Substring(1);
    }

    public static Agent GetAgent(IEnumerable<Agent> agents, Type interfaceType)
    {
        var agentId = GetWcfAgentId(interfaceType);

        return agents.FirstOrDefault(a => a.Id == agentId);
    }

    public static Binding GetDefaultBinding<TWcfInterface>()
    {
        return GetDefaultBinding(typeof(TWcfInterface));
    }

    public static Binding GetDefaultBinding(Type interfaceType)
    {
        // Null when the interface and its inherited types carry no DefaultBindingAttribute;
        // callers then receive a null Binding.
        var binding = ReflectionHelper
            .GetAttribute<DefaultBindingAttribute>(interfaceType, true)
            ?.GetInstance();
        if (UseWcfDebugging)
        {
            if (binding is CustomBinding customBinding)
            {
                // Only custom bindings are changed: their receive timeout and, when present, the
                // reliable session inactivity timeout become 15 minutes.
                var delay = TimeSpan.FromMinutes(15);
                var reliableSessionElement = customBinding.Elements.OfType<ReliableSessionBindingElement>().FirstOrDefault();
                if (reliableSessionElement != null)
                    reliableSessionElement.InactivityTimeout = delay;
                customBinding.ReceiveTimeout = delay;
            }
        }
        return binding;
    }

    public static ServiceConfiguration GetServiceConfiguration(Agent agent, Type interfaceType)
    {
        ServerBase server = null;
        if (!string.IsNullOrEmpty(ServerGroup))
            server = agent.Server.Groups.SingleOrDefault(g => g.Id == ServerGroup);
        if (server == null)
            server = agent.Server;
        var serverHost = server.BaseUri;
        foreach (Match match in Regex.Matches(serverHost, @"{env:(?<var>[a-zA-Z_0-9]+)}"))
        {
            var value = Environment.GetEnvironmentVariable(match.Groups["var"].Value);
            if (!string.IsNullOrEmpty(value))
                serverHost = serverHost.Replace(match.Value, value);
        }
        var agentId = agent.Id;
        var uri = new Uri(new Uri(serverHost), agentId);
        var binding = GetDefaultBinding(interfaceType);
        return new ServiceConfiguration { Id = agentId, Uri = uri, Binding = binding };
    }

    public static ServiceConfiguration GetServiceConfiguration(IEnumerable<Agent> agents, Type interfaceType)
    {
        var agent = GetAgent(agents, interfaceType);

        // A missing agent gives null, but an agent without a server throws.
        if (agent == null)
            return null;

        if (agent.Server == null)
            throw new InvalidOperationException("Agent '" + agent.Id + "' is not assigned to a server.");

        return GetServiceConfiguration(agent, interfaceType);
    }

    public class ServiceConfiguration
    {
        public string Id { get; set; }

        public Uri Uri { get; set; }

        public Binding Binding { get; set; }
    }
}
