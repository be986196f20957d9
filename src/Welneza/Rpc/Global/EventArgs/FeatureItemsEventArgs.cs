/*
 * Wraps a dictionary that pairs each mapped model with a feature flag. Each property builds a
 * fresh read-only list: all keys, or only the keys whose flag is true or false.
 */
using System.Collections.Generic;
using System.Linq;

using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.EventArgs
{
	public class FeatureItemsEventArgs<TModel> : ItemsEventArgs<TModel>
	{
		private readonly IDictionary<TModel, bool> _items;

		public override IList<TModel> Items => _items.Select(i => i.Key).ToList().AsReadOnly();

		public IList<TModel> FeatureEnabledItems => _items.Where(i => i.Value).Select(i => i.Key).ToList().AsReadOnly();

		public IList<TModel> FeatureDisabledItems => _items.Where(i => !i.Value).Select(i => i.Key).ToList().AsReadOnly();

		public FeatureItemsEventArgs(IDictionary<TModel, bool> list)
		{
			_items = list;
		}

		public static FeatureItemsEventArgs<TModel> MapFrom<TSource>(IList<TSource> src, IncludeLevelType includeLevel = IncludeLevelType.Basic) where TSource : IFeatureUpdate
		{
			// Each source is mapped to a model key, and its IsFeatureEnabled becomes the value.
			// ToDictionary throws if two sources map to equal models.
			return new FeatureItemsEventArgs<TModel>(src.ToDictionary(s => MappingHelper.Map<TSource, TModel>(s, includeLevel), s => s.IsFeatureEnabled));
		}
	}
}
