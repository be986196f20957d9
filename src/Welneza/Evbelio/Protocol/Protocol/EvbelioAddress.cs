/*
 * Wraps a 16-bit node address as a value type that is equal to another only when the numbers
 * match, with named constants for the reserved values.
 */
using System;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// A 16-bit node address on an Evbelio network.
    /// </summary>
    public struct EvbelioAddress : IEquatable<EvbelioAddress>
    {
        /// <summary>
        /// The direct peer, not routed.
        /// </summary>
        public static readonly EvbelioAddress DontRoute = new EvbelioAddress(0x0000);

        /// <summary>
        /// The portal server.
        /// </summary>
        public static readonly EvbelioAddress PortalServer = new EvbelioAddress(0x0001);

        /// <summary>
        /// All nodes.
        /// </summary>
        public static readonly EvbelioAddress Broadcast = new EvbelioAddress(0xFFFE);

        /// <summary>
        /// Unset or invalid.
        /// </summary>
        public static readonly EvbelioAddress Error = new EvbelioAddress(0xFFFF);

        /// <summary>
        /// A default(EvbelioAddress) has Address 0, so it equals DontRoute.
        /// </summary>
        public EvbelioAddress(ushort address)
        {
            Address = address;
        }

        public ushort Address { get; }

        public bool Equals(EvbelioAddress other) => Address == other.Address;

        public override bool Equals(object obj) => obj is EvbelioAddress other && Equals(other);

        /// <summary>
        /// The ushort widens to int, so two different addresses never share a hash code.
        /// </summary>
        public override int GetHashCode() => Address;

        public static bool operator ==(EvbelioAddress left, EvbelioAddress right) => left.Equals(right);

        public static bool operator !=(EvbelioAddress left, EvbelioAddress right) => !left.Equals(right);

        /// <summary>
        /// Reserved values print by name, and any other prints as 0x plus four uppercase hex
        /// digits; for example, 42 prints as 0x002A.
        /// </summary>
        public override string ToString()
        {
            if (this == DontRoute)
                return "DontRoute";
            if (this == PortalServer)
                return "PortalServer";
            if (this == Broadcast)
                return "Broadcast";
            if (this == Error)
                return "Error";
            return "0x" + Address.ToString("X4");
        }
    }
}
