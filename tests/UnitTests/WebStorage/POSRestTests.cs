/*
 * Starts a CloudStoreServer on a free loopback port with one account that holds an active and a
 * closed realm, and drives POSRest against it. The calls covered are OAuth 1 activation and login,
 * OAuth 2 web sign-in and migration, sign-out, XML and JSON posts and queries, and MASProcessor's
 * batch-close-hour calls. xUnit builds CloudStoreFixture once for the test class, so every test
 * shares one server, and each test that signs in passes its own company name. Results are awaited
 * with Wait and Result, so a failing call surfaces as an exception inside the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Web;
using Intuit.LORVIVIO.WebStorage;
using Intuit.LORVIVIO.WebStorage.Model;
using LocalCloudStore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UnitTests.WebStorage
{
    /// <summary>The local cloud store on a free 127.0.0.1 port, with one user who holds one realm.</summary>
    public sealed class CloudStoreFixture : IDisposable
    {
        public const string Realm = "9130348";
        public readonly CloudStoreServer Server;

        public CloudStoreFixture()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped at once so the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new CloudStoreServer(port).Start();
            // The first realm is active and has a merchant account number, a gift card flag and a
            // persona with two roles; the second is CLOSED, and the realm list is expected to hold
            // both, in this order.
            Server.AddAccount(new Account
            {
                Login = "ann", Password = "secret", UserId = "oii-ann", Email = "ann@shop.example",
                Realms =
                {
                    JObject.Parse(@"{realmId: " + Realm + @", displayName: ['Ann Shop'], RealmStatus: 'ACTIVE', IsPOSEnabled: true, IsGiftCardAccepted: true, MerchantAccountNumber: '5247',
                        Persona: [{email: {address: 'ann@shop.example'}, Role: [
                            {roleId: 'Intuit.ims.gopayment.GoPayment_Core.admin', roleType: 'OFFERING', name: 'admin'},
                            {roleId: 'Intuit.ims.other', roleType: 'OTHER', name: 'other'}]}]}"),
                    JObject.Parse("{realmId: 77, displayName: ['Closed'], RealmStatus: 'CLOSED'}")
                }
            });
        }

        /// <summary>A POSRest pointed at the local store through its settings, signed in on the web page as ann.</summary>
        public POSRest SignedInRest(string company)
        {
            // Both custom URIs are set to the server's base address, so the calls in these tests
            // reach the local store.
            var rest = new POSRest { WebEnvironment = WebEnvironment.Prod, CustomUri = Server.BaseUri, CustomOAuthUri = Server.BaseUri,
                POSCompanyName = company, RealmId = Realm };
            // The browser step is played by hand: the state parameter is taken from the login URL,
            // the server issues a code for the account's credentials, and both go back to the
            // client as a redirect to NativeRedirectUri.
            var loginUrl = new Uri(rest.GetOAuth2LoginUrl("oii-ann", true).Result);
            var state = HttpUtility.ParseQueryString(loginUrl.Query)["state"];
            var code = Server.SignIn("ann", "secret");
            Assert.True(rest.SignInWithWebAuthorizationResponse(new Uri(rest.NativeRedirectUri + "?code=" + code + "&state=" + state)).Result);
            return rest;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these don't overlap with the
    /// other tests in the "Logger" collection.
    /// </summary>
    [Collection("Logger")]
    public class POSRestTests : IClassFixture<CloudStoreFixture>
    {
        private readonly CloudStoreFixture _cloud;

        public POSRestTests(CloudStoreFixture cloud)
        {
            _cloud = cloud;
        }

        [Fact]
        public void ActivatesAndLogsInWithOAuth1()
        {
            var rest = new POSRest { CustomOAuthUri = _cloud.Server.BaseUri };
            // The consumer's string form is parsed back through KeyAndSecret, so activation must
            // survive that round trip.
            var consumer = rest.Activate().Wait();
            Assert.False(consumer.IsInvalid());
            rest.SetActivation(new KeyAndSecret(consumer.ToString()));

            var token = rest.GetAccessToken("ann", "secret").Wait();
            Assert.False(token.IsInvalid());
            rest.SetAccessToken(token);
            Assert.True(rest.IsAuthenticated);

            // A wrong password must give a POSAuthException with IsInvalidLogin set.
            Assert.True(Assert.Throws<POSAuthException>(() => rest.GetAccessToken("ann", "wrong").Wait()).IsInvalidLogin);

            DevDefined.OAuth.Framework.IToken requestToken;
            string loginUrl;
            // The request token is written into the out parameter, and the login URL must carry
            // the user name, the read-only flag and that token.
            rest.GetOAuthSessionAndLoginUrl("http://127.0.0.1/done", "ann", true, out requestToken, out loginUrl);
            Assert.StartsWith(rest.AccountsUrl() + "/plain-oauth-signin.html?", loginUrl);
            Assert.Contains("&username=ann&userid_readonly=true&oauth_token=" + requestToken.Token + "&", loginUrl);

            // The same key with a wrong secret still fails, but the test requires that this
            // failure is not reported as an invalid login.
            rest.SetActivation(new KeyAndSecret(consumer.Key, "forged"));
            Assert.False(Assert.Throws<POSAuthException>(() => rest.GetAccessToken("ann", "secret").Wait()).IsInvalidLogin);
        }

        [Fact]
        public void MigratesTheOAuth1TokenToAnOAuth2SignIn()
        {
            var rest = new POSRest { CustomUri = _cloud.Server.BaseUri, CustomOAuthUri = _cloud.Server.BaseUri, POSCompanyName = "migrate" };
            rest.SetActivation(rest.Activate().Wait());
            rest.SetAccessToken(rest.GetAccessToken("ann", "secret").Wait());
            // The OAuth 1 activation and token are set first; the migration answer must contain a
            // "code" field, and the sign-in after it must leave the account's user id set.
            Assert.True(rest.InitializeAuthClient().Result);

            Assert.Contains("\"code\"", rest.MigrateTokenToAuth2().Wait());
            Assert.True(rest.SignInWithAuthorizationCode().Result);
            Assert.Equal("oii-ann", rest.OIIUserId);
            Assert.Equal("ann", rest.GetUserInfo().Wait().LoginName);
        }

        [Fact]
        public void ReadsUserInfoAndRealmsOfTheSignedInUser()
        {
            var rest = _cloud.SignedInRest("user");
            Assert.Equal("oii-ann", rest.OIIUserId);
            Assert.True(rest.IsPaymentsSignedIn().Result);

            var user = rest.GetUserInfo().Wait();
            Assert.Equal("ann", user.LoginName);
            Assert.Equal(CloudStoreFixture.Realm, user.CurrentRealmId);

            // An unknown user id is looked up before the realms are asked for.
            rest.OIIUserId = null;
            var realms = rest.GetRealms().Wait().RealmList;
            // The closed realm is still listed, after the active one.
            Assert.Equal(new[] { long.Parse(CloudStoreFixture.Realm), 77L }, realms.Select(x => x.Id));
            Assert.Equal("ann@shop.example", realms[0].EmailAddress);
            Assert.Equal(new[] { "Intuit.ims.gopayment.GoPayment_Core.admin" }, realms[0].Persona[0].Role.Select(x => x.RoleId));
            Assert.True(realms[0].Persona[0].IsGoPaymentRoleAvailable);
        }

        [Fact]
        public void WebSignInWithTheLoginNameKeepsTheAccountIdAndTheExpirationAskedFor()
        {
            var rest = new POSRest { CustomUri = _cloud.Server.BaseUri, CustomOAuthUri = _cloud.Server.BaseUri, POSCompanyName = "login",
                OAuthTokensExpiration = 2 * 24 * 3600 };
            // Here the login hint is the login name instead of the user id, and the expiration
            // asked for is 2 * 24 * 3600 = 172800 seconds.
            var state = HttpUtility.ParseQueryString(new Uri(rest.GetOAuth2LoginUrl("ann", true).Result).Query)["state"];
            var code = _cloud.Server.SignIn("ann", "secret");
            Assert.True(rest.SignInWithWebAuthorizationResponse(new Uri(rest.NativeRedirectUri + "?code=" + code + "&state=" + state)).Result);

            Assert.Equal(2, rest.GetRealms().Wait().RealmList.Count);
            // The realm count shows the sign-in reached the same account; with 172800 seconds
            // asked for, GetTokenExpiryDuration is expected to report 1.
            Assert.Equal(1, rest.GetTokenExpiryDuration().Result);
        }

        [Fact]
        public void SignOutLeavesNoBearerAndTheStoreRefuses()
        {
            var rest = _cloud.SignedInRest("signout");
            rest.SignOut().Wait();

            // After sign-out the bearer is an empty string, not null, and the store answers 401 to
            // the next user-info request.
            Assert.Equal("", rest.GetOAuth2BearerToken().Result);
            Assert.Equal(HttpStatusCode.Unauthorized,
                Assert.Throws<POSRestException>(() => rest.GetUserInfo().Wait()).Code);
        }

        [Fact]
        public void PostsAndQueriesSettingsAsXml()
        {
            var rest = _cloud.SignedInRest("settings");
            // The marker is a second before the posts, so a query from it includes every record
            // written below.
            var marker = DateTime.UtcNow.AddSeconds(-1);

            var saved = rest.PostAsync(new Setting { Key = "TaxRate", Value = "7.5" }).Wait();
            Assert.NotNull(saved.Id);
            // A created setting starts at SyncToken 0; an update that sends the current token 0
            // moves it to 1.
            Assert.Equal(0u, saved.SyncToken);
            var updated = rest.PostAsync(new Setting { Id = saved.Id, SyncToken = 0, Key = "TaxRate", Value = "8" }).Wait();
            Assert.Equal(1u, updated.SyncToken);

            // Sending token 0 again once it is 1 is refused with the server's StaleSyncToken code.
            var stale = Assert.Throws<POSRestException>(() => rest.PostAsync(new Setting { Id = saved.Id, SyncToken = 0, Key = "TaxRate" }).Wait());
            Assert.Equal(CloudStoreServer.StaleSyncToken.ToString(), stale.ErrorCode);

            var found = rest.QueryAsync<Setting>(marker).ToList().Wait();
            Assert.Equal("8", found.Single(x => x.Id == saved.Id).Value);
            // A marker a minute ahead returns nothing.
            Assert.Empty(rest.QueryAsync<Setting>(DateTime.UtcNow.AddMinutes(1)).ToList().Wait());

            // A full page of 100 makes the client ask for the next one.
            for (var i = 0; i < 100; i++) rest.PostAsync(new Setting { Key = "K" + i, Value = "v" }).Wait();
            // The earlier TaxRate setting plus the 100 new ones give 101, which only comes out if
            // the second page is fetched.
            Assert.Equal(101, rest.QueryAsync<Setting>(marker).ToList().Wait().Count);
        }

        [Fact]
        public void BulkPutsAndQueriesCategoriesProductsAndImages()
        {
            var rest = _cloud.SignedInRest("inventory");
            var marker = DateTime.UtcNow.AddSeconds(-1);

            // A bulk post returns one result per object sent, with ErrorCode 0 for each one
            // stored.
            var departments = rest.PostAsyncWithJson(new Departments(new[] { new Department { Name = "Shoes", Code = "SH", ExternalKey = "d1" } })).Wait();
            var shoes = departments.Single();
            Assert.Equal(0, shoes.ErrorCode);
            Assert.Equal(0u, shoes.SyncToken);

            var items = rest.PostAsyncWithJson(new Items(new[]
            {
                new Item { Name = "Boot", ExternalKey = "i1", DepartmentRef = shoes.Id, Desc = "Leather",
                    Prices = new List<ItemPrice> { new ItemPrice { PriceLevel = 1, Amount = 59.5 } },
                    MetaData = new MetaData { LastUpdatedTime = DateTime.UtcNow } },
                new Item { Name = "Ghost", ExternalKey = "i2", Id = 999999, SyncToken = 0 }
            })).Wait();
            Assert.Equal(0, items.Single(x => x.ExternalKey == "i1").ErrorCode);
            // The item with an Id the server never issued fails with ObjectNotFound, while the
            // other item in the same batch is still stored.
            Assert.Equal(CloudStoreServer.ObjectNotFound, items.Single(x => x.ExternalKey == "i2").ErrorCode);
            var boot = items.Single(x => x.ExternalKey == "i1");

            var renamed = rest.PostAsyncWithJson(new Departments(new[] { new Department { Id = shoes.Id, SyncToken = 0, Name = "Footwear", ExternalKey = "d1" } })).Wait();
            // Renaming with token 0 moves the department to SyncToken 1, and the query below sees
            // only the new name.
            Assert.Equal(1u, renamed.Single().SyncToken);

            var images = rest.PostAsyncWithJson(new Images(new[]
            {
                new ItemImage { ItemRef = boot.Id.Value, ExternalKey = "p1", Type = "jpg", Image = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
                    MetaData = new MetaData { CreateTime = DateTime.UtcNow } },
                new ItemImage { ItemRef = boot.Id.Value, ExternalKey = "p2", Type = "jpg", Image = Convert.ToBase64String(new byte[600 * 1024]) },
                new ItemImage { ItemRef = 424242, ExternalKey = "p3", Type = "jpg", Image = "" }
            })).Wait();
            // The 600 KB image is refused with ImageTooLarge; the other two results are not
            // checked here.
            Assert.Equal(CloudStoreServer.ImageTooLarge, images.Single(x => x.ExternalKey == "p2").ErrorCode);

            Assert.Equal("Footwear", rest.QueryAsyncWithJson<Department>(marker).ToList().Wait().Single().Name);
            var product = rest.QueryAsyncWithJson<Item>(marker).ToList().Wait().Single();
            // A stored item comes back with its department, its single price and a null Error.
            Assert.Equal(new object[] { "Boot", "Leather", shoes.Id, 59.5, null }, new object[] { product.Name, product.Desc, product.DepartmentRef, product.Prices.Single().Amount, product.Error });
            var image = rest.QueryAsyncWithJson<ItemImage>(marker, new Dictionary<string, string> { { "hasProduct", "True" } }).ToList().Wait().Single();
            // Only one image comes back with hasProduct True; its bytes 1, 2, 3 are returned as
            // the Base64 text "AQID".
            Assert.Equal(new object[] { boot.Id.Value, "AQID" }, new object[] { image.ItemRef, image.Image });
            Assert.Empty(rest.QueryAsyncWithJson<Department>(DateTime.UtcNow.AddMinutes(1)).ToList().Wait());
        }

        [Fact]
        public void QueriesReceiptsSinceAMarkerAndById()
        {
            var rest = _cloud.SignedInRest("receipts");
            var marker = DateTime.UtcNow.AddSeconds(-1);
            Func<string, SalesReceipt> receipt = status => new SalesReceipt
            {
                Type = "Sale",
                SalesReceiptHeader = new SalesReceiptHeader { DocNumber = 12, ReceiptStatus = status, Store = 1, Cashier = "ann" },
                Lines = new List<Line>
                {
                    new Line { Amount = 20, SalesItem = new SalesItem { ItemRef = 5, Qty = 2, Tax = new Tax { Percent = 7.5, Taxable = true } } },
                    new Line { Amount = 20, Payment = new Payment { Type = "Cash", TenderName = "Cash" } }
                }
            };
            var regular = rest.PostAsync(receipt("Regular")).Wait();
            rest.PostAsync(receipt("Held")).Wait();

            // The XML query filtered to RegularOrVoided must return only the Regular receipt, with
            // both its lines, and not the Held one.
            var v1 = rest.QueryAsync<SalesReceipt>(marker, new Dictionary<string, string> { { "ReceiptStatus", "RegularOrVoided" } }).ToList().Wait();
            Assert.Equal(new[] { regular.Id }, v1.Select(x => x.Id));
            Assert.Equal(2, v1[0].Lines.Count);

            // The JSON query has no status filter, so it lists both receipts.
            var listed = rest.QueryAsyncWithJson<SalesReceipt>(marker).ToList().Wait();
            Assert.Equal(2, listed.Count);
            // The by-id query returns the whole receipt, down to the item's tax percent and the
            // payment's tender name, plus a server update time.
            var full = rest.QueryAsyncForReceiptWithJson<SalesReceipt>(regular.Id.ToString()).Single();
            Assert.Equal(new object[] { "Sale", 12, "ann", 7.5, "Cash" }, new object[] { full.Type, full.SalesReceiptHeader.DocNumber,
                full.SalesReceiptHeader.Cashier, full.Lines[0].SalesItem.Tax.Percent, full.Lines[1].Payment.TenderName });
            Assert.NotNull(full.MetaData.ServerLastUpdatedTime);
        }

        [Fact]
        public void GetsSetsAndClearsTheBatchCloseHour()
        {
            var rest = _cloud.SignedInRest("batch");
            var bearer = rest.GetOAuth2BearerToken().Result;
            var mas = new MASProcessor(rest);
            string error;

            // Hour 5 is accepted; 25 is refused and leaves 5 stored.
            Assert.StartsWith("Set Batch close hour successfully", mas.SetBatchCloseHour(CloudStoreFixture.Realm, bearer, "5"));
            Assert.Equal("5", mas.GetBatchCloseHour(CloudStoreFixture.Realm, bearer, out error));
            Assert.StartsWith("Set Batch close hour failed", mas.SetBatchCloseHour(CloudStoreFixture.Realm, bearer, "25"));
            Assert.Equal("5", mas.GetBatchCloseHour(CloudStoreFixture.Realm, bearer, out error));

            Assert.True(mas.ClearBatchCloseHour(CloudStoreFixture.Realm, bearer, out error));
            // After a clear the hour reads as null; with a bearer the store does not know it reads
            // as "-1", and the error text holds 401.
            Assert.Null(mas.GetBatchCloseHour(CloudStoreFixture.Realm, bearer, out error));
            Assert.Equal("-1", mas.GetBatchCloseHour(CloudStoreFixture.Realm, "Bearer nobody", out error));
            Assert.Contains("401", error);
        }

        [Fact]
        public void QueriesTheMerchantAccountAndChangesItsBatchCloseHour()
        {
            var rest = _cloud.SignedInRest("merchant");
            var mas = new MASProcessor(rest);
            // The ticket for the merchant calls comes from the user info bound to the active
            // realm.
            var ticket = rest.GetBoundUserInfo(long.Parse(CloudStoreFixture.Realm)).Wait().MASTicket();

            Assert.Equal("Status OK", mas.MerchantAccountMod(ticket, 3).Wait().StatusDetail);
            var account = mas.MerchantAccountQuery(ticket).Wait();
            // The hour set just before shows up next to the merchant number and gift card flag
            // given to the realm in the fixture.
            Assert.Equal(new object[] { 0, "5247", true, 3 }, new object[] { account.statusCode, account.MerchantAccountNumber, account.IsGiftCardAccepted, account.BatchCloseHour });

            // Setting -1 clears the hour, so the next query returns null.
            mas.MerchantAccountMod(ticket, -1).Wait();
            Assert.Null(mas.MerchantAccountQuery(ticket).Wait().BatchCloseHour);
            // A ticket the store cannot serve is expected to give a nonzero status code rather
            // than an exception.
            Assert.NotEqual(0, mas.MerchantAccountQuery(":404").Wait().statusCode);
        }
    }
}
