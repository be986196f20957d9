/*
 * Tests the object mapper and the ModelItem base class. Order and OrderInfo share property names
 * with different types (enum to string, list to array, Dictionary to IDictionary), and attributes
 * exclude properties from basic or from all mapping. A customer that points back to its order
 * checks cyclic references. Product and Label derive from ModelItem to check entity state
 * tracking, cloning, duplication, default names and the split of feature items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welneza.Rpc.Global.Attributes;
using Welneza.Rpc.Global.EventArgs;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Model;
using Welneza.Rpc.Global.Types;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class MappingTests
    {
        public class Customer
        {
            public string Name { get; set; }

            public Order LastOrder { get; set; }
        }

        public class Order
        {
            public Guid Id { get; set; }

            public OrderState State { get; set; }

            public Customer Customer { get; set; }

            public List<string> Lines { get; set; }

            public Dictionary<string, int> Stock { get; set; }

            /// <summary>
            /// Skipped by the default mapping but copied at IncludeLevelType.Full, while
            /// IgnoreForMapping is skipped at both levels tested.
            /// </summary>
            [IgnoreForBasicMapping]
            public string Remark { get; set; }

            [IgnoreForMapping]
            public string Secret { get; set; }
        }

        public enum OrderState
        {
            Open,
            Closed
        }

        /// <summary>
        /// The mapper calls Initialize after mapping, which the test sees through Initialized.
        /// </summary>
        public class OrderInfo : IMappingInitializable
        {
            public Guid Id { get; set; }

            public string State { get; set; }

            public Customer Customer { get; set; }

            public string[] Lines { get; set; }

            public IDictionary<string, int> Stock { get; set; }

            public string Remark { get; set; }

            public string Secret { get; set; }

            public bool Initialized { get; private set; }

            public void Initialize() => Initialized = true;
        }

        public class Product : ModelItem<Product>, IHasName, IFeatureUpdate
        {
            private string _name;

            public string Name
            {
                get => _name;
                set
                {
                    // PropertyChanged is raised only on a real change, and the entity state
                    // tracking follows that notification.
                    if (_name == value)
                        return;
                    _name = value;
                    OnPropertyChanged();
                }
            }

            public bool IsFeatureEnabled { get; set; }
        }

        public class Label : ModelItem<Label>
        {
            /// <summary>
            /// The setter always raises PropertyChanged, yet this attribute keeps the change from
            /// marking the item as changed.
            /// </summary>
            [IgnoreModelItemEntityState]
            public string Name
            {
                get => null;
                set => OnPropertyChanged();
            }
        }

        [Fact]
        public void ObjectsAreMappedDeeplyPerIncludeLevel()
        {
            var order = new Order { Id = Guid.NewGuid(), State = OrderState.Closed, Customer = new Customer { Name = "Jan" }, Lines = new List<string> { "a", "b" }, Remark = "r", Secret = "s" };
            // The cycle makes the mapped customer's LastOrder lead back to the same mapped
            // customer, so the mapper reuses objects it has already mapped.
            order.Customer.LastOrder = order;

            var basic = order.Map<Order, OrderInfo>();
            var full = order.MapTo<OrderInfo>(IncludeLevelType.Full);
            var list = new List<Order> { order }.Map<Order, OrderInfo>(IncludeLevelType.Full);
            // MapAsync maps the task's result once it completes.
            var mappedAsync = Task.FromResult(order).MapAsync<Order, OrderInfo>().Result;

            Assert.Equal(order.Id, basic.Id);
            Assert.Equal("Closed", basic.State);
            Assert.Equal(new[] { "a", "b" }, basic.Lines);
            Assert.NotSame(order.Customer, basic.Customer);
            Assert.Equal("Jan", basic.Customer.Name);
            Assert.Null(basic.Remark);
            Assert.Equal("r", full.Remark);
            Assert.Null(full.Secret);
            Assert.True(basic.Initialized);
            Assert.Equal(order.Id, Assert.Single(list).Id);
            Assert.Equal(order.Id, mappedAsync.Id);
            Assert.Same(basic.Customer, basic.Customer.LastOrder.Customer);

            var target = new Order { Remark = "kept", Secret = "kept" };
            // Mapping into an existing instance returns that instance; Remark keeps its value
            // because basic mapping skips it.
            Assert.Same(target, order.Map(target));
            Assert.Equal(OrderState.Closed, target.State);
            Assert.Equal("kept", target.Remark);
            // A null source list overwrites the target's list with null.
            Assert.Null(new Order().Map(target).Lines);
        }

        [Fact]
        public void DictionariesAreMappedWithTheirEntries()
        {
            var order = new Order { Stock = new Dictionary<string, int> { ["bolt"] = 3, ["nut"] = 5 } };

            var info = order.Map<Order, OrderInfo>();

            // The dictionary is copied into a new instance with equal entries.
            Assert.NotSame(order.Stock, info.Stock);
            Assert.Equal(order.Stock.OrderBy(e => e.Key), info.Stock.OrderBy(e => e.Key));
        }

        [Fact]
        public void ModelItemsCloneUpdateAndTrackChanges()
        {
            TranslationTests.UseTranslations();
            var product = new Product { Name = "Bolt" };
            // New items start as Added and ResetEntityState makes them Unchanged. Clone keeps Id
            // and state, while Duplicate gets a new Id and starts as Added.
            Assert.Equal(EntityStateType.Added, product.EntityState);
            product.ResetEntityState();

            var clone = product.Clone();
            var duplicate = product.Duplicate();
            Assert.Equal(product.Id, clone.Id);
            Assert.Equal(EntityStateType.Unchanged, clone.EntityState);
            Assert.NotEqual(product.Id, duplicate.Id);
            Assert.Equal(EntityStateType.Added, duplicate.EntityState);

            // Changes made inside UpdatePropertiesWithoutTracking are not counted, but
            // UpdateModelFrom copies values and marks the item Modified.
            product.UpdatePropertiesWithoutTracking(p => p.Name = "Nut");
            Assert.False(product.HasChanges());
            product.UpdateModelFrom(new Product { Id = product.Id, Name = "Screw" });
            Assert.Equal("Screw", product.Name);
            Assert.Equal(EntityStateType.Modified, product.EntityState);
            // A property ignored by another model type is still tracked here.
            var label = new Label { Name = "x" };
            label.ResetEntityState();
            label.Name = "y";
            Assert.False(label.HasChanges());
            product.ResetEntityState();
            product.Name = "Washer";
            Assert.True(product.HasChanges());

            // With true the name is derived from the duplicate's current name, giving "Bolt -
            // copy"; with false the clone gets the default name.
            duplicate.NewItemNameOrDefault(true);
            clone.NewItemNameOrDefault(false);
            Assert.Equal("Bolt - copy", duplicate.Name);
            Assert.Equal("New product", clone.Name);

            var items = new List<Product> { new Product { Name = "On", IsFeatureEnabled = true }, new Product { Name = "Off" } };
            // MapFrom splits items by IsFeatureEnabled, and Items keeps them all.
            var args = FeatureItemsEventArgs<Product>.MapFrom(items);
            Assert.Equal("On", Assert.Single(args.FeatureEnabledItems).Name);
            Assert.Equal("Off", Assert.Single(args.FeatureDisabledItems).Name);
            Assert.Equal(2, args.Items.Count);
        }
    }
}
