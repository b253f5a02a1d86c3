/*
 * Runs the connector's customer synchronization end to end against an in-memory QboService whose
 * clock the tests set by hand, so each online save is stamped with a chosen time. Each test seeds
 * online customers with Online, builds a POS batch from Pos and Meta strings and optional markers,
 * and runs Sync, which makes the connector calls in the plug-in's order and parses the XML result.
 * Assertions read the online side back through the connector's own REST query and compare the
 * returned posdata, meta and marker attributes. The Callback supplies POS records the batch leaves
 * out, and the last test checks LastError after failed activation and login.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBOEConnector;
using QboSharp;
using QboSharp.Model;
using Xunit;
using Connector = Intuit.LORVIVIO.QBOEConnector.QBOEConnector;

namespace UnitTests.QBOEConnector
{
    public class QBOEConnectorTests
    {
        /// <summary>
        /// Fixed base time; every version in the tests is an offset in hours from it, so the hours
        /// alone decide which change is newer.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 9, 0, 0);
        private readonly QboService _service = new QboService();
        private readonly Connector _connector = new Connector();
        /// <summary>
        /// Read by the service through the lambda set in the constructor; a test changes it before
        /// a save to stamp that save, and before Sync to set the run's time.
        /// </summary>
        private DateTime _now = T0;

        public QBOEConnectorTests()
        {
            // One user and one company with Id 7; Online saves under that id, and Sync selects the
            // first company listed, which is this one.
            _service.Users["ann"] = "pw";
            _service.Companies.Add(new UserCompanyMap { CompanyId = "7", CompanyName = "Shop", BaseURI = "https://qbo.example/7" });
            // The lambda captures the field rather than its current value, so every later
            // assignment to _now takes effect on the next service call.
            _service.Clock = () => _now;
            // Binds the connector's REST layer to this service, so connector calls see the same
            // data that Online and the direct _service.Save calls write.
            _connector.Rest.Service = _service;
        }

        /// <summary>
        /// The plug-in's callback: answers from the POS records it holds besides the batch.
        /// </summary>
        private class Callback : IQBOESyncCallback
        {
            /// <summary>
            /// Customer records the host holds outside the batch; a test adds elements here before
            /// calling Sync.
            /// </summary>
            public readonly XElement Held = new XElement("posdata");
            /// <summary>
            /// Every held record needs a SID element, because the explicit cast to long throws on a
            /// missing element.
            /// </summary>
            public string GetSingleEntryBySid(long sid) { return Answer(x => (long)x.Element("SID") == sid); }
            /// <summary>
            /// The nullable cast turns a record without QboId into null, which equals no id, so
            /// only records tagged with an online id can match.
            /// </summary>
            public string GetSingleEntryByQboId(uint qboId) { return Answer(x => (uint?)x.Element("QboId") == qboId); }
            public void ReportProgress(string stage, int value) { }

            private string Answer(Func<XElement, bool> match)
            {
                // Only the first match is used, so duplicate keys resolve to the earliest added
                // record.
                var e = Held.Elements().FirstOrDefault(match);
                // Null tells the connector the host has no such record; a hit is wrapped as
                // syncresults/posdata, the same envelope Synchronize returns.
                return e == null ? null : new XElement("syncresults", new XElement("posdata", e)).ToString();
            }
        }

        private readonly Callback _pos = new Callback();

        /// <summary>
        /// As the plug-in does: activate, log in, select the first company, sync the customers.
        /// </summary>
        private XElement Sync(string input)
        {
            // The order matters: without an activation first, GetAccessToken fails with
            // consumer_key_rejected, as the last test shows, and SetCompany needs the base URI and
            // id that AvailableCompanies lists.
            _connector.SetActivation(_connector.Activate());
            _connector.SetAccessToken(_connector.GetAccessToken("ann", "pw"));
            var company = XElement.Parse(_connector.AvailableCompanies()).Element("Company");
            _connector.SetCompany(company.Element("BaseUri").Value, company.Element("Id").Value);
            return XElement.Parse(_connector.Synchronize(SyncArea.Customers, input, _pos));
        }

        private static string Pos(long sid, string first, string last, DateTime updated)
        {
            // Both timestamps take the one updated value in sortable s format, so a record's POS
            // version is its last change time.
            return string.Format("<customer><SID>{0}</SID><FirstName>{1}</FirstName><LastName>{2}</LastName>" +
                                 "<CreateTime>{3:s}</CreateTime><LastUpdatedTime>{3:s}</LastUpdatedTime></customer>",
                                 sid, first, last, updated);
        }

        private static string Meta(long posKey, DateTime posVersion, uint qboKey, uint qboVersion)
        {
            // One mapping between a POS key and version and an online id and SyncToken, which the
            // connector compares with both sides' current values.
            return string.Format("<syncrecord><poskey>{0}</poskey><posver>{1:s}</posver><oekey>{2}</oekey><oever>{3}</oever></syncrecord>",
                                 posKey, posVersion, qboKey, qboVersion);
        }

        private Customer Online(string first, string last)
        {
            // Saved at the current _now; the returned copy carries the id and SyncToken the
            // service assigns, and the asserts show SyncToken 0 for a new record.
            return _service.Save("7", new Customer { GivenName = first, FamilyName = last });
        }

        private Customer[] OnlineCustomers()
        {
            // A start of DateTime.MinValue takes every online customer, whatever time it was
            // saved.
            return _connector.Rest.QueryAsync<Customer>(DateTime.MinValue).ToEnumerable().ToArray();
        }

        [Fact]
        public void CustomersSyncBothWays()
        {
            // The online customer is saved at +1h, the POS change is at +2h and the run happens at
            // +3h, all after both markers at T0.
            _now = T0.AddHours(1);
            var bob = Online("Bob", "Online");
            _now = T0.AddHours(3);

            var output = Sync(string.Format("<syncdata posmarker='{0:s}' oemarker='{0:s}'><posdata>{1}</posdata></syncdata>",
                                            T0, Pos(5, "Ann", "Pos", T0.AddHours(2))));

            // The POS customer with SID 5 has no mapping, so the connector creates it online.
            var created = OnlineCustomers().Single(x => x.Id != bob.Id);
            Assert.Equal(new[] { "Ann", "Pos" }, new[] { created.GivenName, created.FamilyName });
            var posdata = output.Element("posdata").Elements().Single();
            // The online-only customer comes back to POS with SID 0, since it has no POS key yet.
            Assert.Equal(new[] { "0", "Bob", "Online" }, posdata.Elements().Select(x => x.Value));
            var meta = output.Element("meta").Elements().Select(x => string.Join(" ", x.Elements().Select(e => e.Value)));
            // Each new pair gets a mapping: the created record with its POS time and SyncToken 0,
            // and the online-only one with POS key 0 and POS version DateTime.MinValue.
            Assert.Equal(new[]
            {
                string.Format("5 {0:s} {1} 0", T0.AddHours(2), created.Id),
                string.Format("0 {0:s} {1} 0", DateTime.MinValue, bob.Id)
            }, meta);
            // Markers advance to the newest change read on each side: +2h for POS and +1h online.
            Assert.Equal(T0.AddHours(2), DateTime.Parse(output.Attribute("posmarker").Value));
            Assert.Equal(T0.AddHours(1), DateTime.Parse(output.Attribute("oemarker").Value));
        }

        [Fact]
        public void MappedChangesUpdateTheOtherSideAndChangesOnBothSidesMerge()
        {
            // Five online customers saved at T0 with SyncToken 0, mapped to POS keys 1 to 5 at
            // version T0 and SyncToken 0.
            var online = new[] { "A", "B", "C", "D", "E" }.Select(x => Online(x, "Old")).ToArray();
            var meta = string.Concat(online.Select((x, i) => Meta(i + 1, T0, x.Id, 0)));
            _now = T0.AddHours(2);
            // A, B and D change online at +2h, which raises their SyncToken to 1.
            foreach (var i in new[] { 0, 1, 3 })
                _service.Save("7", new Customer { Id = online[i].Id, GivenName = online[i].GivenName, FamilyName = "Online" });
            _now = T0.AddHours(4);

            // POS changes A and C at +3h and B at +1h, while D and E stay at T0; with the online
            // marker at +1h, the +2h online edits count as changes.
            var output = Sync(string.Format("<syncdata posmarker='{0:s}' oemarker='{1:s}'><posdata>{2}</posdata><meta>{3}</meta></syncdata>",
                                            T0, T0.AddHours(1),
                                            Pos(1, "A", "Pos", T0.AddHours(3)) + Pos(2, "B", "Pos", T0.AddHours(1)) +
                                            Pos(3, "C", "Pos", T0.AddHours(3)) + Pos(4, "D", "Old", T0) + Pos(5, "E", "Old", T0),
                                            meta));

            // A changed on both sides and POS is newer (+3h over +2h), so POS wins; B changed on
            // both and online is newer (+2h over +1h), so online wins, yet both are written online
            // again to SyncToken 2. C changed only in POS and is written once, D changed only
            // online and is not written, and E keeps 0.
            Assert.Equal(new[] { "A Pos 2", "B Online 2", "C Pos 1", "D Online 1", "E Old 0" },
                         OnlineCustomers().OrderBy(x => x.GivenName).Select(x => x.GivenName + " " + x.FamilyName + " " + x.SyncToken));
            // POS receives the merged A and B and D's online change; C already holds its value
            // there, and E is untouched.
            Assert.Equal(new[] { "1 A Pos", "2 B Online", "4 D Online" },
                         output.Element("posdata").Elements().Select(x => string.Join(" ", x.Elements().Select(e => e.Value))));
            // Every pair that was touched gets fresh versions, and E's mapping is left out because
            // nothing about it changed.
            Assert.Equal(new[]
            {
                string.Format("1 {0:s} {1} 2", T0.AddHours(3), online[0].Id),
                string.Format("2 {0:s} {1} 2", T0.AddHours(1), online[1].Id),
                string.Format("3 {0:s} {1} 1", T0.AddHours(3), online[2].Id),
                string.Format("4 {0:s} {1} 1", T0, online[3].Id)
            }, output.Element("meta").Elements().Select(x => string.Join(" ", x.Elements().Select(e => e.Value))));
            // The markers become the newest change seen: +3h in POS and +2h online.
            Assert.Equal(T0.AddHours(3), DateTime.Parse(output.Attribute("posmarker").Value));
            Assert.Equal(T0.AddHours(2), DateTime.Parse(output.Attribute("oemarker").Value));
        }

        [Fact]
        public void UnchangedCustomersAreLeftAlone()
        {
            var ann = Online("Ann", "Same");
            _now = T0.AddHours(1);

            // No markers are given, so everything is read, but the POS version and SyncToken both
            // equal the mapping.
            var output = Sync(string.Format("<syncdata><posdata>{0}</posdata><meta>{1}</meta></syncdata>",
                                            Pos(5, "Ann", "Same", T0), Meta(5, T0, ann.Id, 0)));

            // An unchanged pair produces no posdata and no meta entry and keeps SyncToken 0.
            Assert.Empty(output.Element("posdata").Elements());
            Assert.Empty(output.Element("meta").Elements());
            Assert.Equal(0u, OnlineCustomers().Single().SyncToken);
            // Both markers still move to T0, the time of the records read, even though nothing was
            // written.
            Assert.Equal(T0, DateTime.Parse(output.Attribute("posmarker").Value));
            Assert.Equal(T0, DateTime.Parse(output.Attribute("oemarker").Value));
        }

        [Fact]
        public void ARunThatReadsNothingWritesNoMarkers()
        {
            var output = Sync("<syncdata />");

            // With nothing read on either side, the result has empty posdata and meta and no
            // marker attributes at all, which the exact string comparison checks.
            Assert.Equal("<syncresults><posdata /><meta /></syncresults>", output.ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void PosRecordsTheBatchLacksAreAskedOfTheHost()
        {
            var bob = Online("Bob", "Online");
            var cy = Online("Cy", "Old");
            _now = T0.AddHours(2);
            _service.Save("7", new Customer { Id = cy.Id, GivenName = "Cy", FamilyName = "Online" });
            _now = T0.AddHours(4);
            // The POS knows Bob by his online id, and changed Cy after the last sync.
            _pos.Held.Add(XElement.Parse(Pos(9, "Bob", "Pos", T0).Replace("</customer>", "<QboId>" + bob.Id + "</QboId></customer>")),
                          XElement.Parse(Pos(3, "Cy", "Pos", T0.AddHours(3))));

            // The batch holds only the mapping for POS key 3 and neither POS record, so both come
            // from the callback: key 3 by SID, and the unmapped online customer by its online id,
            // which finds SID 9.
            var output = Sync(string.Format("<syncdata><meta>{0}</meta></syncdata>", Meta(3, T0, cy.Id, 0)));

            // The unmapped customer goes back under the found SID 9 rather than 0, with its online
            // values; the mapped one's POS change at +3h beats its online edit at +2h, so it goes
            // both ways.
            Assert.Equal(new[] { "9 Bob Online", "3 Cy Pos" },
                         output.Element("posdata").Elements().Select(x => string.Join(" ", x.Elements().Select(e => e.Value))));
            Assert.Equal("Pos", OnlineCustomers().Single(x => x.Id == cy.Id).FamilyName);
        }

        [Fact]
        public void ActivationAndLoginFailuresSetLastError()
        {
            // Offline, Activate returns null and LastError carries the connection failure text.
            _service.IsOnline = false;
            Assert.Null(_connector.Activate());
            Assert.Equal("Unable to connect to the remote server", _connector.LastError);

            _service.IsOnline = true;
            // Without SetActivation, even a correct password is refused with
            // consumer_key_rejected.
            Assert.Null(_connector.GetAccessToken("ann", "pw"));
            Assert.Equal("oauth_problem=consumer_key_rejected", _connector.LastError);

            _connector.SetActivation(_connector.Activate());
            // After activation, a wrong password gives xoauth_password and leaves the connector
            // unauthenticated.
            Assert.Null(_connector.GetAccessToken("ann", "bad"));
            Assert.Equal("oauth_problem=xoauth_password", _connector.LastError);
            Assert.False(_connector.IsAuthenticated);
        }
    }
}
