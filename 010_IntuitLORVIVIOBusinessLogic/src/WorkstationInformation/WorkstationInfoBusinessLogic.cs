/*
 * Reads and writes this computer's WorkstationInfo row through a PetaPoco Database, and models the
 * PreMFA counter data that is stored as XML text. WorkstationInfoBusinessLogic holds one Database,
 * set by the constructor or replaced by SetDBConnection, and each of its queries filters or
 * inserts by System.Environment.MachineName. PreMFAInfo converts to and from XML with
 * XmlSerializer: the string constructor parses it and ToString writes it. PreMFACounters wraps the
 * list of counters nested inside it.
 */
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.Common.Security.BackupAuth;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Intuit.LORVIVIO.BusinessLogic.WorkstationInformation
{
    /// <summary>
    /// Each method uses _db as it stands at call time, so a SetDBConnection call affects every
    /// later read and write on this instance.
    /// </summary>
    public class WorkstationInfoBusinessLogic : IWorkstationInfoBusinessLogic
    {
        #region Private Members
        private Database _db;
        #endregion


        #region Interface IWorkstationInfoBusinessLogic Implementation

        #region Method GetWorkstationInfo
        /// <summary>
        /// GetWorkstationInfo
        /// </summary>
        public WorkstationInfo GetWorkstationInfo()
        {
            // Stays null when no row matches, when the retry below never sees an open connection,
            // or when any other exception is caught.
            WorkstationInfo wsi = null;

            SqlWhereClause whereClause = null;
            try
            {
                whereClause = new SqlWhereClause();
                // Matches ComputerName against this machine's name. The clause is built before the
                // query so the retry loop below can reuse it.
                whereClause.AddWhereField<string>("ComputerName", "=", System.Environment.MachineName);
                // FirstOrDefault keeps only the first matching row; for example, two rows for the
                // same machine yield whichever comes back first.
                wsi = _db.Query<WorkstationInfo>(string.Format("select * from WorkstationInfo {0}", whereClause)).ToList().FirstOrDefault();
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException opens a retry window. The loop spins for up to 500
                // ms without sleeping and queries again only once the connection reports Open.
                var sw = new Stopwatch();

                sw.Start();
                while (sw.ElapsedMilliseconds < 500L)
                {
                    // Each attempt's exception is swallowed, so the loop keeps trying until a
                    // query succeeds or 500 ms have passed.
                    try
                    {
                        // Database is not ready for any communication yet. Skip this time and come back later again
                        if (_db != null && _db.Connection.State == ConnectionState.Open)
                        {
                            wsi = _db.Query<WorkstationInfo>(string.Format("select * from WorkstationInfo {0}", whereClause)).ToList().FirstOrDefault();
                            // Leaves the loop on the first successful query, even if that query
                            // found no row.
                            break;
                        }
                    }
                    catch
                    {
                        // Avoid throwing another exception from here. Continue trying again
                    }
                }
                sw.Stop();
            }
            catch (Exception)
            {
            }

            return wsi;
        }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// The Database given here can be swapped later through SetDBConnection.
        /// </summary>
        public WorkstationInfoBusinessLogic(Database db)
        {
            _db = db;
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }
        #endregion

        #region Method SetAuthMigrated
        public int SetAuthMigrated()
        {
            try
            {
                SqlWhereClause whereClause = new SqlWhereClause();
                whereClause.AddWhereField<string>("ComputerName", "=", System.Environment.MachineName);

                // Sets AuthMigrated to 1 on each row whose ComputerName is this machine. Returns
                // the affected-row count from Execute, for example 0 when this machine has no row
                // yet.
                return _db.Execute(new Sql(string.Format("Update QBPOS.WorkstationInfo set AuthMigrated = 1 {0}", whereClause)));

            }
            catch (Exception ex)
            {
                // Any failure propagates to the caller.
                throw ex;
            }
        }
        #endregion

        #region Method InsertWorkStationInfo
        /// <summary>
        /// InsertWorkStationInfo
        /// </summary>
        /// <param name="WSNo"></param>
        /// <param name="Preference"></param>
        /// <param name="AuthMigrated"></param>
        /// <param name="PreMFACounters"></param>
        /// <returns></returns>
        public int InsertWorkStationInfo(int WSNo, string Preference, byte AuthMigrated, string PreMFACounters)
        {
            try
            {

                // Values bind positionally to @0 through @4. ON EXISTING UPDATE makes SQL Anywhere
                // update the row that has the same primary key instead of failing on it.
                return _db.Execute(new Sql(@"Insert into QBPOS.WorkstationInfo(ComputerName, WSNo, Preference, AuthMigrated, PreMFACounters) on existing update values (@0,@1,@2,@3,@4)",
                    System.Environment.MachineName, WSNo, Preference, AuthMigrated, PreMFACounters));


            }
            catch (Exception ex)
            {
                // Any failure propagates to the caller.
                throw ex;
            }
        }
        #endregion
    }


    /// <summary>
    /// This is wrapper class for PreMFACounters
    /// </summary>
    [XmlRoot("PreMFAInfo")]
    public class PreMFAInfo
    {
        #region Private Memebers

        /// <summary>
        /// Created on first read through the PreMFACounters getter, so that property never returns
        /// null.
        /// </summary>
        private PreMFACounters _counters;
        /// <summary>
        /// These defaults apply to new instances and to XML that lacks IsActive or State elements;
        /// for example, an empty PreMFAInfo element yields IsActive true and State "Triggered".
        /// </summary>
        private bool _isActive = true;
        private string _state = "Triggered";
        #endregion

        #region Constructors

        public PreMFAInfo() { }
        /// <summary>
        /// Parses XML in the form ToString writes into a temporary instance, then copies its three
        /// values. A null string throws from StringReader, and malformed XML throws from the
        /// serializer.
        /// </summary>
        public PreMFAInfo(string preMAFInfo)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(PreMFAInfo));
                // The XmlReader rejects DTDs and resolves no external resources.
                using (var reader = new StringReader(preMAFInfo))
                using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var item = (PreMFAInfo)serializer.Deserialize(xmlReader);
                    this.PreMFACounters = item.PreMFACounters;
                    this.IsActive = item.IsActive;
                    this.State = item.State;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Constructors

        /// <summary>
        /// PreMFACounters
        /// </summary>
        [XmlElement("PreMFACounters")]
        public PreMFACounters PreMFACounters
        {
            get
            {
                // Lazy creation means callers and the serializer always get a counters object,
                // even after the setter was given null.
                if (_counters == null)
                {
                    _counters = new PreMFACounters();
                }
                return _counters;

            }
            set
            {
                _counters = value;
            }
        }
        /// <summary>
        /// IsActive
        /// </summary>
        [XmlElement("IsActive")]
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;

            }
        }
        /// <summary>
        /// State
        /// </summary>
        [XmlElement("State")]
        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;

            }
        }
        /// <summary>
        /// Serializes this instance to an XML string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string resultInfoString = string.Empty;
            try
            {
                // Overridden to return the XML text of this instance rather than the type name.
                var serializer = new XmlSerializer(typeof(PreMFAInfo));
                XmlSerializerNamespaces xmlNameSpace = new XmlSerializerNamespaces();
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                // Output is indented and has no XML declaration.
                xws.OmitXmlDeclaration = true;
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // xsi and xsd namespace attributes to the root element.
                xmlNameSpace.Add("", "");
                using (StringWriter textWriter = new StringWriter())
                {

                    using (var xmlWriter = XmlWriter.Create(textWriter, xws))
                    {
                        serializer.Serialize(xmlWriter, this, xmlNameSpace);
                        // Get the Xml as string
                        resultInfoString = textWriter.ToString();
                    }
                }
            }
            catch (ArgumentNullException argumentNullEx)
            {
                // Each catch rethrows, so callers see the same exception types that the serializer
                // raised.
                throw argumentNullEx;
            }
            catch (InvalidOperationException InvalidOperationEx)
            {
                throw InvalidOperationEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultInfoString;
        }
    }

    /// <summary>
    /// This is wrapper class for Counters
    /// </summary>
    public class PreMFACounters
    {
        /// <summary>
        /// Follows the same lazy pattern: the Counters getter creates an empty list on first read,
        /// or after null was assigned.
        /// </summary>
        private List<Counter> _counters;

        /// <summary>
        /// Constructor
        /// </summary>
        public PreMFACounters() { }

        /// <summary>
        /// List of counters
        /// </summary>
        public List<Counter> Counters
        {
            get
            {
                if (_counters == null)
                {
                    _counters = new List<Counter>();
                }
                return _counters;
            }
            set { _counters = value; }
        }
    }
}
