/*
 * Runs one sync pass for a local and remote entity type, taking an XML string and returning one.
 * Synchronize parses records, mappings and two markers from the input and wraps them in a
 * LocalSyncProvider. It pairs that with a QboSyncProvider over the shared REST client and hands
 * both to the orchestrator, with this object as converter and metadata helper. Subclasses supply
 * conversion, merge and record XML. Single-record lookups go back to the caller through the
 * callback stored for the current call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp;
using QboSharp.Model;
using SyncSharp;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    /// <summary>
    /// Converts POSEntity and QboEntity notation
    /// </summary>
    /// <typeparam name="TPos">POSEntity type</typeparam>
    /// <typeparam name="TQbo">QboEntity type</typeparam>
    public abstract class Synchronizer<TPos, TQbo> : ISynchronizer<TPos>, ISyncConvertor<TPos, TQbo>, IMetadataHelper<TPos> where TPos : POSEntity, new() where TQbo : QboEntity, new()
    {
        private readonly RestSharpOE _rest;
        /// <summary>
        /// Set by each Synchronize call and read by GetSingleEntityByPosKey and
        /// GetSingleEntityByQboKey.
        /// </summary>
        private IQBOESyncCallback _posCallback;

        protected Synchronizer(RestSharpOE rest)
        {
            _rest = rest;
        }

        public string Synchronize(string input, IQBOESyncCallback posCallback)
        {
            var xml = XElement.Parse(input);
            var posList = XmlToPOS(xml);
            var syncMeta = XmlToMeta(xml);

            _posCallback = posCallback;

            var localSync = new LocalSyncProvider<TPos>(posList, syncMeta, xml.AttributeDate("posmarker"), xml.AttributeDate("oemarker"));
            var qboSync = new QboSyncProvider<TQbo>(_rest);

            var orchestrator = new SyncOrchestrator<TPos, TQbo, long, uint, DateTime, uint, DateTime, DateTime>(localSync, qboSync, localSync, this);
            // First blocks until the orchestrator's observable yields a value, and throws if it
            // completes without one.
            orchestrator.Synchronize().First();

            var syncResults = new XElement("syncresults",
                                      new XElement("posdata", POStoXml(localSync.SyncResults)),
                                      new XElement("meta", MetaToXML(localSync.UpdatedMeta)));

            // A marker still at DateTime.MinValue, which is what a missing or unparseable input
            // attribute becomes, is left out of the reply.
            if (localSync.Marker1 !=  DateTime.MinValue)
                syncResults.Add(new XAttribute("posmarker", localSync.Marker1));

            if (localSync.Marker2 != DateTime.MinValue)
                syncResults.Add(new XAttribute("oemarker", localSync.Marker2));

            return syncResults.ToString();
        }

        public abstract TQbo Convert(TPos data1);

        public abstract TPos ConvertBack(TQbo data2);

        public abstract Tuple<TPos, TQbo> Merge(TPos data1, TQbo data2);

        /// <summary>
        /// A missing meta element yields an empty list. Malformed keys or sync tokens throw, while
        /// a bad posver becomes DateTime.MinValue. IsDirty stays false, so loaded mappings are not
        /// returned by UpdatedMeta.
        /// </summary>
        public List<SyncRecord> XmlToMeta(XElement xml)
        {
            var meta = xml.Element("meta");

            if (meta == null)
                return new List<SyncRecord>();

            return meta.Elements().Select(x =>
                          new SyncRecord
                          {
                              PosKey = x.ElementLong("poskey"),
                              PosVersion = x.ElementDate("posver"),
                              QboKey = x.ElementUint("oekey"),
                              QboVersion = x.ElementUint("oever")
                          }).ToList();
        }

        private static IEnumerable<XElement> MetaToXML(IEnumerable<SyncRecord> meta)
        {
            return meta.Select(x => new XElement("syncrecord",
                                        new XElement("poskey", x.PosKey),
                                        new XElement("posver", x.PosVersion),
                                        new XElement("oekey", x.QboKey),
                                        new XElement("oever", x.QboVersion)));
        }

        /// <summary>
        /// Fills only the fields every entity shares; XmlToPOS in a subclass adds its own fields
        /// after this call.
        /// </summary>
        public TPos FromXML(XElement xml)
        {
            var item = new TPos
            {
                SID = xml.ElementLong("SID"),
                CreateTime = xml.ElementDate("CreateTime"),
                LastUpdatedTime = xml.ElementDate("LastUpdatedTime"),
                QboId = xml.ElementUint("QboId"),
                SyncToken = xml.ElementUint("SyncToken"),
                QboSyncVersion = xml.ElementDate("QboSyncVersion"),
            };

            return item;
        }

        public TPos GetSingleEntityByPosKey(long posKey)
        {
            return XmlToPOSSingleEntry(_posCallback.GetSingleEntryBySid(posKey));
        }

        public TPos GetSingleEntityByQboKey(uint qboKey)
        {
            return XmlToPOSSingleEntry(_posCallback.GetSingleEntryByQboId(qboKey));
        }

        /// <summary>
        /// A null or empty reply from the callback gives null. Otherwise the reply is parsed and
        /// its first record taken, which throws if it holds none.
        /// </summary>
        private TPos XmlToPOSSingleEntry(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
                return default(TPos);

            var xml = XElement.Parse(xmlString);
            return XmlToPOS(xml).First();
        }

        public abstract List<TPos> XmlToPOS(XElement xml);
        public abstract IEnumerable<XElement> POStoXml(IEnumerable<TPos> syncResults);
    }
}
