/*
 * Checks the query strings EcommerceAuthentication builds for the online database, with the
 * subscriber id read from the company database's KeyValueStorage table. The constructor empties
 * that table and registers this fixture's business logic in the static context before it builds
 * the objects.
 */
using System.Runtime.Serialization;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.CloudSync;
using UnitTests.BusinessLogic;
using Xunit;
using ZenvoVel.Logging;

namespace UnitTests.Shell.CloudSync
{
    /// <summary>
    /// The online database queries of the e-commerce check, with the subscriber id from the
    /// company database's key-value storage (POSService, which both classes' constructors take,
    /// can't be made here, so they are made bare and given their storage and logger).
    /// </summary>
    [Collection("CompanyDatabase")]
    public class EcommerceQueryTests
    {
        readonly CompanyDatabase _database;
        readonly EcommerceAuthentication _ecommerce;

        public EcommerceQueryTests(CompanyDatabase database)
        {
            _database = database;
            database.Db.Execute("delete from KeyValueStorage");
            var builder = new ContainerBuilder();
            builder.RegisterInstance(database.Logic);
            ComponentContextProvider.Context = builder.Build();
            // KeyValueStorage gets only a logger; EcommerceAuthentication gets that storage in
            // _kvs and a logger of its own.
            _ecommerce = Bare<EcommerceAuthentication>(("_kvs", Bare<KeyValueStorage>(("_logger", new Logger("kvs")))), ("_logger", new Logger("ecommerce")));
        }

        static T Bare<T>(params (string Field, object Value)[] fields)
        {
            // GetUninitializedObject runs no constructor or field initializer, so every field not
            // named in the arguments stays at its default.
            var o = (T)FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var f in fields)
                typeof(T).GetField(f.Field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, f.Value);
            return o;
        }

        [Fact]
        public void TheSubscriberIsLookedUpByField8WithItsRecordId()
        {
            // The stored id appears after EX in the query on field 8, and includeRids is 1.
            _database.Db.Execute("insert into KeyValueStorage(EntryKey, Value) values ('Ecommerce_SubScriberId', 'S77')");
            Assert.Equal("<qdbapi><usertoken><QUICKBASE_USER_TOKEN></usertoken><query>{'8'.EX.S77}</query><includeRids>1</includeRids></qdbapi>",
                _ecommerce.GetQuickBaseQueryString());
        }

        [Fact]
        public void NoStoredSubscriberMeansNoQuery()
        {
            // The constructor emptied the table, so there is no subscriber and the method returns
            // null.
            Assert.Null(_ecommerce.GetQuickBaseQueryString());
        }

        [Fact]
        public void TheVerificationDefaultIsLookedUpByField7()
        {
            // Needs no stored entry, because the value after EX is fixed.
            Assert.Equal("<qdbapi><usertoken><QUICKBASE_USER_TOKEN></usertoken><query>{'7'.EX.0123456789}</query><includeRids>1</includeRids></qdbapi>",
                _ecommerce.GetMandatoryVerifyQuickBaseQueryString());
        }
    }
}
