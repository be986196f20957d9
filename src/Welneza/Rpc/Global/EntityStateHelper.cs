/*
 * Merges a newly reported entity state into the state an entity already has.
 */
using Welneza.Rpc.Global.Types;
using System;

namespace Welneza.Rpc.Global
{
    public static class EntityStateHelper
    {
        /// <summary>
        /// Updates the current state with the state.
        /// See GOF Gang-of-Four DesignPatterns (Gamma)
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">state</exception>
        public static EntityStateType UpdateWith(this EntityStateType current, EntityStateType state)
        {
            // The incoming state wins in every case except Modified over Added: an entity added
            // and then modified stays Added, while Modified then Deleted becomes Deleted and
            // Deleted then Added becomes Added.
            switch (state)
            {
                case EntityStateType.Added:
                    return state;
                case EntityStateType.Modified:
                    switch (current)
                    {
                        case EntityStateType.Added:
                            return current;
                        default:
                            return state;
                    }
                case EntityStateType.Deleted:
                    return state;
                case EntityStateType.Unchanged:
                    return state;
                default:
                    // Any value outside the four handled states throws, whatever the current
                    // state.
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }
    }
}
