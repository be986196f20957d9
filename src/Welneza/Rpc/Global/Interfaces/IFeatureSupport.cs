/*
 * Exposes a read-only property holding a list of feature Guids.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Global.Interfaces
{
    public interface IFeatureSupport
    {
        IList<Guid> Feature_Refs
        {
            get;
        }
    }
}
