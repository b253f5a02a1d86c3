/*
 * Puts a schema and two records for entity "style" into the static tables of QBPOSService19, then
 * reads them through EngineStorage, which hands every query to the engine's RESTQuery. xUnit runs
 * the constructor before each test, so each test starts with records 3 and 4 rewritten and _schema
 * parsed from the "style/schema" answer. The tests check how ServiceSchema builds its model, how
 * ServiceHelper reads one record or the list of ids, and that an error answer or a schema without
 * an entity throws.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOS;
using Xunit;

namespace UnitTests.QBPOSInterop
{
    /// <summary>
    /// The entity model read from the engine stand-in through IServiceStorage, the interface
    /// POSService gives the entity model.
    /// </summary>
    public class EntityModelTests
    {
        class EngineStorage : IServiceStorage
        {
            /// <summary>
            /// Each test gets a new engine, but the schema and records it answers from sit in
            /// static tables, so it still sees what the constructor put there.
            /// </summary>
            readonly QBPOSService19 _engine = new QBPOSService19();
            public string ExecuteQuery(string query) { return _engine.RESTQuery(query); }
        }

        readonly EngineStorage _storage = new EngineStorage();
        readonly ServiceSchema _schema;

        public EntityModelTests()
        {
            QBPOSService19.Schemas["style"] = XElement.Parse(
                "<x entity='style' key='StyleSID' id='1'><Field name='StyleSID' type='Int64' id='1'/>" +
                "<Field name='Name' type='String' id='2' length='30' caption='Style name'/><Field name='Price' type='Double' id='3'/>" +
                "<Field name='Size' id='4'><Lookup value='S'/><Lookup value='M'/></Field>" +
                "<Scope name='Items' id='2' type='array'><Field name='ItemSID' type='Int64' id='1'/></Scope></x>");
            // GetOrAdd keeps a table an earlier test made; records 3 and 4 are then overwritten
            // rather than added twice.
            var records = QBPOSService19.Records.GetOrAdd("style", _ => new ConcurrentDictionary<long, XElement>());
            // Record 3 is the one with extras: attributes on Name (one written "True"), an empty
            // Price that reads as null, and two Items children that make the array scope's count
            // of 2.
            records[3] = XElement.Parse("<r><StyleSID>3</StyleSID><Name readonly='true' required='True'>Boots</Name><Price></Price>" +
                "<Items><i><ItemSID>10</ItemSID></i><i><ItemSID>11</ItemSID></i></Items></r>");
            records[4] = XElement.Parse("<r><StyleSID>4</StyleSID><Name>Caps</Name><Price>2.5</Price></r>");
            _schema = new ServiceSchema(XElement.Parse(_storage.ExecuteQuery("style/schema")));
        }

        [Fact]
        public void SchemaHasFieldsLookupsAndScopes()
        {
            Assert.Equal("style", _schema.Entity);
            var name = _schema.Root.GetFieldByName("Name");
            Assert.Equal(FieldType.String, name.FieldType);
            Assert.Equal("Style name", name.Caption);
            Assert.Equal(30, name.FieldLength);
            Assert.Equal(FieldType.Double, _schema.Root.GetFieldByName("Price").FieldType);

            // A Scope without a name, or repeating one, is skipped.
            var schema = new ServiceSchema(XElement.Parse("<x entity='style' id='1'><Scope id='2'/><Scope name='Items' id='3'/><Scope name='Items' id='4'/></x>"));
            // Of the three Scope elements only the id 3 one is kept: id 2 has no name and id 4
            // repeats "Items".
            Assert.Equal(new byte[] { 3 }, schema.Root.ScopeChildren.Select(x => x.ScopeId));
        }

        [Fact]
        public void RecordIsReadWithTypedValuesAttributesAndArrayScope()
        {
            var data = new ServiceData(3, _schema, _storage);
            Assert.True(ServiceHelper.ReadServiceData(_storage, data));
            Assert.True(data.IsRead);
            Assert.Equal("Boots", data.GetFieldValue("Name"));
            Assert.Equal(3L, data.GetFieldValue("StyleSID"));
            Assert.Null(data.GetFieldValue("Price"));
            Assert.True(data.Attributes["Name", "readonly"]);
            Assert.True(data.Attributes["Name", "required"]);
            Assert.False(data.Attributes["Name", "hidden"]);
            Assert.Equal(2, data.GetScopeValue("Items").Count);
        }

        [Fact]
        public void ErrorAnswerFailsTheRead()
        {
            var data = new ServiceData(99, _schema, _storage);
            // Record 99 is not in the table; the read is expected to throw with the engine's error
            // text rather than return false.
            Assert.Equal("Record not found", Assert.Throws<Exception>(() => ServiceHelper.ReadServiceData(_storage, data)).Message);
        }

        [Fact]
        public void SidListHasEveryRecord()
        {
            Assert.Equal(new long?[] { 3, 4 }, ServiceHelper.ReadDataList(_storage, _schema).Select(d => d.Id).ToArray());
        }

        [Fact]
        public void SchemaWithoutEntityIsRejected()
        {
            Assert.Throws<Exception>(() => new ServiceSchema(XElement.Parse("<x key='A'/>")));
        }
    }
}
