/*
 * Checks how validation attributes on an entity and on its nested objects and lists produce error
 * messages. Customer and Subscription derive from ValidationBase, which gives them ValidateEntity,
 * IsValid and the IDataErrorInfo indexer. Address and Country are checked only through the
 * ValidateObject and ValidateList attributes on their parent. Labels come from the translation
 * section named after the class, keyed by property name, so UseTranslations runs first to get the
 * expected English texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Global.Validation;
using Welneza.Rpc.Localization;
using Welneza.Rpc.Global.Validation.Attributes;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class ValidationTests
    {
        public class Country
        {
            [RequiredValidation]
            public string Code { get; set; }
        }

        public class Address
        {
            [RequiredValidation]
            public string City { get; set; }

            [ValidateObject]
            public Country Country { get; set; }
        }

        public class Customer : ValidationBase<Customer>
        {
            [RequiredValidation]
            public string Name { get; set; }

            [MaxLengthValidation(5)]
            public string Code { get; set; }

            [ValidateObject]
            public Address Address { get; set; }

            [ValidateList]
            public List<Address> Addresses { get; set; }
        }

        public class Subscription : ValidationBase<Subscription>
        {
            [RequiredGuidValidation]
            public Guid Owner { get; set; }

            /// <summary>
            /// DayFlags.None is the value that counts as empty for Days.
            /// </summary>
            [RequiredEnumValidation(DayFlags.None)]
            public DayFlags Days { get; set; }

            /// <summary>
            /// Names Days as its partner: with Days set, an empty Email is an error, and with Days
            /// at None it is not, as the tests below expect.
            /// </summary>
            [EmailSendCheckBoxValidation(nameof(Days))]
            public string Email { get; set; }
        }

        [Fact]
        public void InvalidEntityGivesOneIndentedUserMessage()
        {
            TranslationTests.UseTranslations();
            var customer = new Customer
            {
                Code = "123456",
                Address = new Address { City = "Gent", Country = new Country() },
                Addresses = new List<Address> { null, new Address() }
            };

            var result = customer.ValidateEntity();

            Assert.False(customer.IsValid());
            // Each nested level adds three spaces before its bullet, and group lines such as "•
            // Address" carry no text of their own.
            Assert.Equal(string.Join(Environment.NewLine,
                "• Name: is required",
                "• Code: has more than 5 characters",
                "• Address",
                "   • Country",
                "      • Country code: is required",
                "• Addresses",
                "   • City: is required"), result.GetUserMessage());
            // The indexer returns the bare message, without the property label.
            Assert.Equal("has more than 5 characters", ((IDataErrorInfo)customer)["Code"]);
        }

        [Fact]
        public void RequiredChecksHoldForEmptyAndMissingValues()
        {
            TranslationTests.UseTranslations();
            IDataErrorInfo subscription = new Subscription { Days = DayFlags.Monday };

            Assert.NotEmpty(subscription["Owner"]);
            Assert.NotEmpty(subscription["Email"]);
            IDataErrorInfo none = new Subscription();
            Assert.NotEmpty(none["Days"]);
            Assert.Empty(none["Email"]);
            Assert.False(ValidationHelper.IsValidValue<RequiredValidationAttribute>(null));
        }

        [Fact]
        public void ErrorsAreReportedWithoutTranslations()
        {
            // Clears the global translator to show that errors still get a non-empty text when no
            // translations are loaded.
            TranslationManager.Translator = null;
            var customer = new Customer { Name = "Jan", Code = "123456" };

            var result = customer.ValidateEntity();

            Assert.False(customer.IsValid());
            Assert.NotEmpty(result.GetUserMessage());
            Assert.NotEmpty(((IDataErrorInfo)customer)["Code"]);
        }

        [Fact]
        public void OneErrorIsReturnedWithoutBullet()
        {
            TranslationTests.UseTranslations();

            var valid = new Customer { Name = "Jan" };

            Assert.True(valid.IsValid());
            Assert.Equal(string.Empty, new[] { valid.ValidateEntity() }.GetUserMessage());
            Assert.Equal("Name: is required", new Customer().ValidateEntity().GetUserMessage());
        }
    }
}
