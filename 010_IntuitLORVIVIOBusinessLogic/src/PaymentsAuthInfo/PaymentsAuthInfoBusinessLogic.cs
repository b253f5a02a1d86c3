/*
 * Stores and reads per-employee payment login records in PaymentsAuthData, and turns a list of
 * workstation names into XML and back. GetPaymentsAuthData looks up a record by employee and
 * remembers the last one found. InsertPaymentsAuthData writes a row and calls GenerateSID when
 * asked for a new SID. WorkStations and WS are XmlSerializer types for a document of repeated WS
 * elements, each with a WSName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
namespace Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo
{
    #region Using Directives
    using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
    using Intuit.LORVIVIO.BusinessLogic.Model;
    #endregion

    public class PaymentsAuthInfoBusinessLogic : IPaymentsAuthInfoBusinessLogic
    {
        private const string EmployeeSql = "select * from PaymentsAuthData {0}";
        private Database _db;

        /// <summary>
        /// Set only when a lookup finds a row; a lookup that finds nothing leaves the previous
        /// value in place.
        /// </summary>
        public PaymentsAuthData CurrentPaymentsLoginDetails { get; private set; }
        public PaymentsAuthInfoBusinessLogic(Database db)
        {

            _db = db;
        }
        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// Returns the first matching row or null. Query errors propagate.
        /// </summary>
        public PaymentsAuthData GetPaymentsAuthData(long employeeID)
        {
            PaymentsAuthData paymentsAuthData = null;

            SqlWhereClause whereclause = new SqlWhereClause();
            whereclause.AddWhereField("EmployeeSID", "=", employeeID);
            try
            {
                paymentsAuthData = (_db.Query<PaymentsAuthData>(string.Format(EmployeeSql, whereclause)).
                    FirstOrDefault<PaymentsAuthData>());
                if (paymentsAuthData != null)
                {
                    this.CurrentPaymentsLoginDetails = paymentsAuthData;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            return paymentsAuthData;
        }
        /// <summary>
        /// Pass SID -1 to get a generated SID; any other value is used as given. The statement's on
        /// existing update clause updates a row that already exists instead of inserting it again.
        /// Returns the number of rows affected.
        /// </summary>
        public Int32 InsertPaymentsAuthData(long SID, long employeeID, string webLogin, string userID, string workStationInfo)
        {
            DateTime dt = DateTime.Now;
            // Both timestamp columns get this same local time, on an update as well as an insert.
            string lmt = dt.ToString("yyyy-MM-dd HH:mm:ss");
            long lrowID = -1;
            if (SID == -1)
            {
                lrowID = GenerateSID();
            }
            else
                lrowID = SID;
            // Every @ in the login is doubled here, while the other text values only have their
            // single quotes doubled.
            webLogin = webLogin.Replace("@", "@@");
            int noOfRows = _db.Execute(new Sql(string.Format("Insert into QBPOS.PaymentsAuthData(SID, EmployeeSID, WebLogin, UserID, WSInfo, CreatedDTTM, LastModifiedDTTM ) on existing update values ({0},{1},'{2}','{3}','{4}','{5}','{6}')",
            lrowID, employeeID, EscapeSqlValue(webLogin), EscapeSqlValue(userID), EscapeSqlValue(workStationInfo), lmt, lmt)));
            return noOfRows;

        }
        /// <summary>
        /// Because the lock is static, SID generation runs one caller at a time across all
        /// instances, and no two threads use the shared Random at once.
        /// </summary>
        private static readonly object SIDLock = new object();
        private static readonly Random rndSID = new Random();
        /// <summary>
        /// The SID is the current time as a yyyyMMddHHmmss number minus a random value from 1 to
        /// 499999. For example, 20240101120000 could become 20240101000001; a value that already
        /// exists in the table is drawn again.
        /// </summary>
        private long GenerateSID()
        {
            lock (SIDLock)
            {
                long i;
                do
                {
                    string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                    i = Int64.Parse(time) - rndSID.Next(1, 500000);
                }
                while (_db.ExecuteScalar<long>("select count(*) from PaymentsAuthData where SID = @0", 0L, i) > 0);
                return i;
            }
        }

        /// <summary>
        /// Doubles single quotes so each value fits inside a '...' literal; null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }


    [XmlRoot("WorkStations")]
    public class WorkStations
    {
        public WorkStations()
        {
        }
        /// <summary>
        /// Deserializes the given XML and copies its WS list onto this instance; malformed XML
        /// throws.
        /// "&lt;WorkStations&gt;&lt;WS&gt;&lt;WSName&gt;POS1&lt;/WSName&gt;&lt;/WS&gt;&lt;/WorkStations&gt;"
        /// yields one WS named POS1.
        /// </summary>
        public WorkStations(string workstation)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WorkStations));
                using (TextReader reader = new StringReader(workstation))
                {
                    var result = (WorkStations)serializer.Deserialize(reader);
                    this.WS = result.WS;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private List<WS> _ws;
        [XmlElement("WS")]
        public List<WS> WS
        {
            // The list is created on first read, so WS never returns null, even after being set to
            // null.
            get
            {
                if (_ws == null)
                {
                    _ws = new List<WS>();
                }
                return _ws;

            }
            set { _ws = value; }
        }

        /// <summary>
        /// Produces indented XML without an XML declaration.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            try
            {
                XmlSerializer xsSubmit = new XmlSerializer(typeof(WorkStations));

                XmlSerializerNamespaces xsNameSpace = new XmlSerializerNamespaces();
                XmlWriterSettings setting = new XmlWriterSettings();
                setting.Indent = true;
                setting.OmitXmlDeclaration = true;
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its default xsi and xsd namespace declarations to the root.
                xsNameSpace.Add("", "");

                using (StringWriter sw = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sw, setting))
                    {
                        xsSubmit.Serialize(writer, this, xsNameSpace);

                        result = sw.ToString();
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            catch (InvalidOperationException iox)
            {
                throw iox;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }

    }
    /// <summary>
    /// One workstation entry, serialized as a WS element with a WSName child.
    /// </summary>
    public class WS
    {
        [XmlElement("WSName")]
        public string WSName { get; set; }
    }
}
