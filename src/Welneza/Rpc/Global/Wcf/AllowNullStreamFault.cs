using System.Runtime.Serialization;
using System.ServiceModel;

namespace Welneza.Rpc.Global.Wcf
{
    /// <summary>
    /// Represents WCF message fault where service failed to handle request normally.
    /// </summary>
    /// <remarks>See Wiki article <see href="http://en.wikipedia.org/wiki/SOAP#SOAP_Fault">SOAP Fault</see> (last visited 2012-11-06).</remarks>
    [DataContract(Namespace = "urn:Welneza.Rpc")]
    public class AllowNullStreamFault
    {

    }
}
