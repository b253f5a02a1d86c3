/*
 * Tests the web-storage JSON serializers and deserializers in both directions. Serialization tests
 * parse the output with JObject and check that local names become the store's names and that
 * client-only fields are left out. Deserialization tests pass store-shaped JSON through Read and
 * check that ClientLastUpdatedTime offsets come back as UTC.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.WebStorage.Model;
using Intuit.LORVIVIO.WebStorage.Serializers;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

namespace UnitTests.WebStorage
{
    /// <summary>
    /// Puts the class in the xUnit "Logger" collection, so it does not run in parallel with other
    /// classes in that collection.
    /// </summary>
    [Collection("Logger")]
    public class SerializerTests
    {
        /// <summary>
        /// The deserializer takes a REST response, so the JSON is wrapped as its Content; results
        /// are then indexed by position.
        /// </summary>
        private static POSCollections<T> Read<T>(JsonDeserializer<T> deserializer, string json) where T : POSEntity
        {
            return deserializer.Deserialize<POSCollections<T>>(new RestResponse { Content = json });
        }

        [Fact]
        public void ProductsAreRenamedAndDatesCarryTheLocalOffsetWithoutColon()
        {
            var changed = new DateTime(2015, 3, 4, 10, 20, 30, DateTimeKind.Local);
            var raw = new ItemJsonSerializer().Serialize(new Items(new[]
            {
                new Item { Name = "Boot", Desc = "Leather", DepartmentRef = 7, SID = 3,
                    Prices = new List<ItemPrice> { new ItemPrice { PriceLevel = 2, Amount = 9.5 } },
                    MetaData = new MetaData { LastUpdatedTime = changed } }
            }));
            var json = JObject.Parse(raw);

            var product = (JObject)json["Products"]["Product"][0];
            Assert.Equal("Leather", (string)product["Description"]);
            Assert.Equal(7, (int)product["CategoryId"]);
            Assert.Equal(9.5, (double)product["ProductPriceList"][0]["Price"]);
            // Index 22 is the colon in the zzz offset, so "2015-03-04T10:20:30+01:00" becomes
            // "2015-03-04T10:20:30+0100".
            Assert.Contains("\"ClientLastUpdatedTime\":\"" + changed.ToString("yyyy-MM-ddTHH:mm:sszzz").Remove(22, 1) + "\"", raw);
            // Passes only if every listed key is absent, and it needs a "Metadata" object to be
            // present.
            Assert.Null(product["SID"] ?? product["Id"] ?? product["SyncToken"] ?? product["Desc"] ?? product["Metadata"]["LastUpdatedTimeSpecified"]);
        }

        [Fact]
        public void ImagesSendBytesAndProductButNeitherDataStateNorItemName()
        {
            var json = JObject.Parse(new ItemImageJsonSerializer().Serialize(new Images(new[]
            {
                new ItemImage { Id = 4, SyncToken = 1, ItemRef = 9, Image = "AQID", DataState = "Active", ItemName = "Boot",
                    MetaData = new MetaData { LastUpdatedTime = DateTime.Now, ServerLastUpdatedTime = DateTime.Now } }
            })));

            var image = (JObject)json["Images"]["ProductImage"][0];
            // JSON integers read back as long, so the expected boxed values must also be long for
            // Equal to match.
            Assert.Equal(new object[] { 4L, 1L, 9L, "AQID" }, new object[] { (long)image["Id"], (long)image["SyncToken"], (long)image["ProductId"], (string)image["ImageBytes"] });
            Assert.NotNull(image["MetaData"]["ClientLastUpdatedTime"]);
            Assert.Null(image["DataState"] ?? image["ItemName"] ?? image["MetaData"]["ServerLastUpdatedTime"]);
        }

        [Fact]
        public void ImagesAndCategoriesAreReadWithTheClientUpdateTimeTheySend()
        {
            // '2015-03-04T10:20:30+01:00' in the input equals 09:20:30 UTC.
            var changed = new DateTime(2015, 3, 4, 9, 20, 30, DateTimeKind.Utc);
            var image = Read(new ItemImageDeserializer(), @"{Images: {ProductImage: [{Id: 4, ProductId: 9, Metadata: {ClientLastUpdatedTime: '2015-03-04T10:20:30+01:00'}}]}}");
            var category = Read(new DepartmentDeserializer(), @"{Categories: {Category: [{Id: 3, Name: 'Shoes', Metadata: {ClientLastUpdatedTime: '2015-03-04T10:20:30+01:00'}}]}}");
            Assert.Equal(new DateTime?[] { changed, changed }, new[] { image[0].MetaData.LastUpdatedTime, category[0].MetaData.LastUpdatedTime });
        }

        [Fact]
        public void ProductsAreReadAsTheStoreSendsThemAndABadOneKeepsItsError()
        {
            var items = Read(new ItemDeserializer(), @"{Products: {Product: [
                {Id: 5, SyncToken: 2, Name: 'Boot', CategoryId: 7, Description: 'Leather', Taxable: true, UseForMobile: true, ItemNumber: 12,
                 Metadata: {ClientLastUpdatedTime: '2015-03-04T10:20:30+01:00'}, ProductPrice: [{Price: 9.5, PriceLevel: 2}]},
                {Id: 6, Name: 'Odd', ItemNumber: 'twelve'}]}}");

            // Boxed comparison also pins the types: Id is ulong, SyncToken is uint, DepartmentRef
            // is ulong, ItemNumber and PriceLevel are int.
            Assert.Equal(new object[] { 5UL, 2U, 7UL, "Leather", 12, 9.5, 2 }, new object[] { items[0].Id, items[0].SyncToken,
                items[0].DepartmentRef, items[0].Desc, items[0].ItemNumber, items[0].Prices[0].Amount, items[0].Prices[0].PriceLevel });
            Assert.Equal(new DateTime(2015, 3, 4, 9, 20, 30, DateTimeKind.Utc), items[0].MetaData.LastUpdatedTime);
            Assert.Null(items[0].Error);
            // The item with a non-numeric ItemNumber still gets its Id and Name and carries an
            // Error instead of failing the whole collection.
            Assert.Equal(new object[] { 6UL, "Odd" }, new object[] { items[1].Id, items[1].Name });
            Assert.NotNull(items[1].Error);
        }
    }
}
