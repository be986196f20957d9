/*
 * Tests shared helpers: token creation and expiry, short assembly-qualified type names, a
 * collection with range add and remove, key/value strings keyed by enum members, permission trees
 * read from XML, and the change list produced by comparing two objects. Setting and Part are
 * fixtures. Setting's numeric values and DataType attributes drive the key/value conversions. Part
 * mixes a scalar, lists and a reference property so the change comparison can be checked for each
 * kind.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welneza.Common.Utility.Helpers;
using Welneza.Rpc.Global.Attributes;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Permissions;
using Welneza.Rpc.Global.Types;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class GlobalHelperTests
    {
        public enum Setting
        {
            /// <summary>
            /// The numeric values are the keys written into the string, such as 1 for Port and 12
            /// for Secure, and the DataType attributes give the value type used when a typed
            /// dictionary is built.
            /// </summary>
            [DataType(typeof(int))] Port = 1,
            [DataType(typeof(string))] Host = 2,
            [DataType(typeof(bool))] Secure = 12
        }

        public class Part : IHasName
        {
            public Guid Id { get; set; } = Guid.NewGuid();

            public string Name { get; set; }

            public List<Guid> Links { get; set; } = new List<Guid>();

            public List<string> Tags { get; set; } = new List<string>();

            public Part Parent { get; set; }
        }

        [Fact]
        public void TokensCarryDataUntilTheyExpire()
        {
            // A token opens only with the key it was created with; any other generated key gives
            // SecurityTokenException.
            var key = TokenHelper.GenerateKey();
            var token = TokenHelper.CreateToken(key, "user=jan", DateTime.UtcNow.AddMinutes(5));

            Assert.Equal("user=jan", TokenHelper.DecipherTokenAsString(key, token));
            Assert.Throws<SecurityTokenException>(() => TokenHelper.DecipherTokenAsString(TokenHelper.GenerateKey(), token));
            var shortLived = TokenHelper.CreateToken(key, "x", DateTime.UtcNow.AddSeconds(1));
            // Sleeping 2.1 s passes the one-second expiry with margin, so deciphering must report
            // expiry.
            System.Threading.Thread.Sleep(2100);
            Assert.Throws<SecurityTokenExpiredException>(() => TokenHelper.DecipherTokenAsString(key, shortLived));
        }

        [Fact]
        public void ShortTypeNamesLoadAndRangesNotifyTheirCount()
        {
            // The short name must still resolve through Type.GetType for a generic type whose
            // argument is a nested test class.
            Assert.Equal(typeof(List<Part>), Type.GetType(typeof(List<Part>).GetShortAssemblyQualifiedName()));

            var collection = new Welneza.Common.Utility.ObservableCollectionAddRange<int>();
            var changed = new List<string>();
            ((System.ComponentModel.INotifyPropertyChanged)collection).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Each range call raises Count and Item[] once rather than once per element, so adding
            // two and removing one gives four notifications in all.
            collection.AddRange(new[] { 1, 2 });
            collection.RemoveRange(new[] { 1 });
            Assert.Equal(new[] { "Count", "Item[]", "Count", "Item[]" }, changed);
        }

        [Fact]
        public void KeyValueStringsAreReadAndWritten()
        {
            // Starting from null, each entry is written as "#key%value". Updating Port again
            // replaces its value in place, so the result is "#1%8010#12%True" rather than a second
            // Port entry.
            var text = KeyValueStringHashHelper.AddOrUpdate(Setting.Port, 8000, null);
            text = KeyValueStringHashHelper.AddOrUpdate(Setting.Secure, true, text);
            text = KeyValueStringHashHelper.AddOrUpdate(Setting.Port, 8010, text);

            Assert.Equal("#1%8010#12%True", text);
            Assert.Equal(8010, KeyValueStringHashHelper.GetAs<int>(Setting.Port, text));
            // An absent key reads as an empty string, and converting to a dictionary and back
            // reproduces the text exactly.
            Assert.Equal(string.Empty, KeyValueStringHashHelper.Get(Setting.Host, text));
            Assert.Equal(text, KeyValueStringHashHelper.FromDictionary(KeyValueStringHashHelper.ConvertToDictionary(text)));
            // The generic overload reads entries keyed by member name and converts each value to
            // the type from its DataType attribute, so "true" becomes a bool.
            var typed = KeyValueStringHashHelper.ConvertToDictionary<Setting>("#Port%8010#Host%deploy#Secure%true");
            Assert.Equal(8010, typed[Setting.Port]);
            Assert.Equal("deploy", typed[Setting.Host]);
            Assert.Equal(true, typed[Setting.Secure]);
        }

        [Fact]
        public void PermissionTreeIsReadFromXml()
        {
            const string xml = @"<permissions base='Rpc' xmlns='urn://Welneza.Rpc.Permissions'>
  <object id='Plant' available-operations='Read'>
    <object id='Recipes' available-operations='Read,Edit,Delete' default-granted-operations='Read' supports-instances='true' />
  </object>
</permissions>";
            var permissions = (XmlPermission)new XmlSerializer(typeof(XmlPermission)).Deserialize(new StringReader(xml));

            // CreateTree yields one root, Plant, with one child, Recipes. Path joins the ids with
            // dots, and the indexer appends the operation name but throws
            // InvalidOperationException for an operation, such as Create, that is not among the
            // node's available operations.
            var recipes = XmlPermissionNode.CreateTree(permissions).Single().Children.Single();

            Assert.Equal("Plant.Recipes", recipes.Path);
            Assert.Equal("Plant.Recipes.Edit", recipes[OperationType.Edit]);
            Assert.Equal(new[] { OperationType.Read }, recipes.DefaultPermissions);
            Assert.Equal("Plant", (string)recipes.TypedParent);
            Assert.True(permissions.PermissionObjects[0].PermissionObjects[0].SupportsInstances());
            // DefaultPermissions comes from default-granted-operations and is null on an object
            // without that attribute.
            Assert.Null(permissions.PermissionObjects[0].DefaultPermissions());
            Assert.Throws<InvalidOperationException>(() => recipes[OperationType.Create]);
        }

        [Fact]
        public void ActivityLogListsTheChangedProperties()
        {
            var a = Guid.NewGuid();
            var b = Guid.NewGuid();
            // Id is shared; Links differ only in order, and the parents share an Id but differ in
            // Name.
            var original = new Part { Name = "Bolt", Links = { a, b }, Parent = new Part { Name = "Box" } };
            var changed = new Part { Id = original.Id, Name = "Nut", Links = { b, a }, Parent = new Part { Id = original.Parent.Id, Name = "Crate" } };

            var changes = changed.GetChanges(original);

            Assert.True(changes.IsChanged);
            // Links is absent from the expected list, so list order is ignored, and Parent is
            // reported through the parents' names.
            Assert.Equal(new[] { "Name: Bolt -> Nut", "Parent: Box -> Crate" },
                changes.ChangedProperties.Select(c => $"{c.PropertyName}: {c.OldValue} -> {c.NewValue}"));
            Assert.False(original.GetChanges(original).IsChanged);

            var tagged = new Part { Id = original.Id, Name = "Bolt", Links = { a, b }, Parent = original.Parent, Tags = { "new" } };
            // Values equal in every other property leave only the added tag, so Tags is the single
            // change.
            Assert.Equal("Tags", Assert.Single(tagged.GetChanges(original).ChangedProperties).PropertyName);

            var log = new Welneza.Rpc.Global.Model.ActivityLog();
            var notified = new List<string>();
            log.PropertyChanged += (s, e) => notified.Add(e.PropertyName);
            log.Username = "jan";
            // Setting the same value a second time raises no further PropertyChanged.
            log.Username = "jan";
            Assert.Equal(new[] { "Username" }, notified);
        }
    }
}
