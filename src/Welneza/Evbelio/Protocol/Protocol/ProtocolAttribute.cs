/*
 * Marks a class with a protocol mnemonic and optional namespace; one class may carry several, and
 * subclasses do not inherit them.
 */
namespace Welneza.Evbelio.Protocol.Protocol
{
	[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class ProtocolAttribute : System.Attribute
	{
		/// <summary>
		/// Leaves Namespace null.
		/// </summary>
		public ProtocolAttribute(string mnemonic)
			: this(mnemonic, null)
		{
		}

		public ProtocolAttribute(string mnemonic, string ns)
		{
			Mnemonic = mnemonic;
			Namespace = ns;
		}

		public string Mnemonic { get; }
		public string Namespace { get; }
	}
}
