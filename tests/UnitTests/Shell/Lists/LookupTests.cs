/*
 * Checks how three lookups turn records into cache entries: an Inventory object, and customer and
 * vendor records given as XML elements. Each lookup is created with GetUninitializedObject, so its
 * constructor never runs. The inventory lookup is called through its CreateEntry method with the
 * item and its vendor rows. The customer and vendor lookups are called through their private
 * ResponceElementToEntry by reflection.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Intuit.LORVIVIO.BusinessLogic.Model;
using QBPOSShell.Lookup;
using Xunit;

namespace UnitTests.Shell.Lists
{
    /// <summary>
    /// How the lookups turn an entity into their cache entry. The lookups are made without their
    /// constructors, which read the entity's schema from the engine.
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// Creates the lookup with every field at its default, so only members that need no
        /// constructor-set state can be used.
        /// </summary>
        static T Bare<T>() { return (T)FormatterServices.GetUninitializedObject(typeof(T)); }

        [Fact]
        public void AnItemBecomesAnEntryCostedAtItsLastCostAndPricedAtItsFirstPrice()
        {
            var item = new Inventory { ItemSID = 12, Desc1 = "Shirt", LastCost = 4m, CompanyOHQty = 3m, Price1 = 10m, Price2 = 9m };
            // The two vendor rows for vendor 7 cost 4.5 and 5, but the entry's cost is still the
            // item's LastCost of 4. The unset Desc2 reads "", and the price comes from Price1
            // (10), not Price2. The decimals are compared as doubles.
            var entry = Bare<InventoryLookup>().CreateEntry(item, new[]
            {
                new InventoryVendor { VendSID = 7, OrderCost = 4.5m }, new InventoryVendor { VendSID = 7, OrderCost = 5m }
            });

            Assert.Equal(12, entry.SID);
            Assert.Equal("Shirt", entry.Desc1);
            Assert.Equal("", entry.Desc2);
            Assert.Equal(3.0, entry.Qty);
            Assert.Equal(4.0, entry.Cost);
            Assert.Equal(10.0, entry.Price);
        }

        [Fact]
        public void ACustomerRecordBecomesAnEntryAndACompanyIsListedByItsName()
        {
            var read = typeof(CustomerLookup).GetMethod("ResponceElementToEntry", BindingFlags.Instance | BindingFlags.NonPublic);
            // The entry's LastName reads LName until IsCompany is set, and then reads the Company
            // value.
            var entry = (CustomerLookupEntry)read.Invoke(Bare<CustomerLookup>(), new object[] { XElement.Parse(
                "<customer><CustSID>5</CustSID><FName>Ann</FName><LName>Lee</LName><Company>Acme</Company><IsCompany>false</IsCompany></customer>") });

            Assert.Equal(5, entry.SID);
            Assert.Equal("Lee", entry.LastName);
            entry.IsCompany = true;
            Assert.Equal("Acme", entry.LastName);
        }

        [Fact]
        public void AVendorRecordBecomesAnEntryAndUnknownFieldsAreLeftOut()
        {
            var read = typeof(VendorLookup).GetMethod("ResponceElementToEntry", BindingFlags.Instance | BindingFlags.NonPublic);
            // Phone1 fills Phone, and Notes has no field on the entry.
            var entry = (VendorLookupEntry)read.Invoke(Bare<VendorLookup>(), new object[] { XElement.Parse(
                "<vendor><VndrSID>9</VndrSID><Company>Acme</Company><Phone1>555</Phone1><Notes>x</Notes></vendor>") });

            Assert.Equal(9, entry.SID);
            Assert.Equal("Acme", entry.Company);
            Assert.Equal("555", entry.Phone);
        }
    }
}
