/*
 * Reads and writes rows of the EMVParameter table, keyed by device serial number; rows whose
 * serial is NULL act as defaults. The lookup methods first query rows for the given serial and
 * fall back to the defaults when none exist. The fallback is row ID 1 for the single-row read, and
 * the L5000 rows with a NULL serial for the lane read and the timestamp reset. Write, WriteDefault
 * and WriteAllRecords insert rows, and GetAllRecords returns every row. Database errors are
 * rethrown to the caller, except in GetAllRecords, which returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace Intuit.LORVIVIO.BusinessLogic.EMVParameters
{
    public class EMVParameterBusinessLogic : IEMVParameterBusinessLogic
    {
        #region Private member
        private const string EMVParameterContentSql = "select * from EMVParameter {0}";

        private Database _db;
        #endregion

        public EMVParameterBusinessLogic(Database db)
        {
            _db = db;
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        public EMVParameter GetEMVParameterContent(string deviceSerialNumber)
        {
            EMVParameter emvParameter = null;
            SqlWhereClause whereClause = new SqlWhereClause();
            whereClause.AddWhereField<string>("DeviceSerialNumber", "=", deviceSerialNumber);
            try
            {
                // Rows for this serial win over the default. With rows of IDs 4 and 11 for this
                // serial, ordering by Convert.ToInt64(ID) descending returns the row with ID 11,
                // so the order is numeric rather than textual.
                List<EMVParameter> emvParameters = _db.Query<EMVParameter>(string.Format(EMVParameterContentSql, whereClause)).ToList();
                if (emvParameters != null && emvParameters.Count > 0)
                {
                    emvParameter = emvParameters.OrderByDescending(x => Convert.ToInt64(x.ID)).FirstOrDefault();
                }
                else
                {
                    // No row exists for this serial, so the row with ID 1 is returned, or null if
                    // that row is absent too.
                    emvParameter = _db.Query<EMVParameter>(string.Format(EMVParameterContentSql, "where ID = 1")).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return emvParameter;
        }

        public List<EMVParameter> GetEMVParameterContentForLane5000(string deviceSerialNumber)
        {
            List<EMVParameter> emvParameters = null;
            SqlWhereClause whereClause = new SqlWhereClause();
            whereClause.AddWhereField<string>("DeviceSerialNumber", "=", deviceSerialNumber);
            try
            {
                List<EMVParameter> emvParamterList = _db.Query<EMVParameter>(string.Format(EMVParameterContentSql, whereClause)).ToList();
                if (emvParamterList != null && emvParamterList.Count > 0)
                {
                    // Returns up to the two newest rows for the serial, e.g. IDs 3, 7 and 12 give
                    // 12 and then 7.
                    emvParameters = emvParamterList.OrderByDescending(x => Convert.ToInt64(x.ID)).Take(2).ToList();
                }
                else
                {
                    // The fallback returns every L5000 row with a NULL serial, which may be more
                    // or fewer than two.
                    emvParameters = _db.Query<EMVParameter>(string.Format(EMVParameterContentSql, "where DeviceName='L5000' and DeviceSerialNumber is NULL")).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return emvParameters;
        }

        /// <summary>
        /// Zeroes Timestamp on the L5000 rows for this serial when any exist, otherwise on the
        /// default L5000 rows with a NULL serial, and returns the affected row count.
        /// </summary>
        public int ResetTimestampLane5000ContactLimit(string deviceSerialNumber)
        {
            int result = 0;
            SqlWhereClause whereClause = new SqlWhereClause();
            whereClause.AddWhereField<string>("DeviceSerialNumber", "=", deviceSerialNumber);
            // Both conditions must hold, so rows for this serial under another device name are
            // neither found nor reset.
            whereClause.And();
            whereClause.AddWhereField<string>("DeviceName", "=", "L5000");
            try
            {
                List<EMVParameter> emvParamterList = _db.Query<EMVParameter>(string.Format(EMVParameterContentSql, whereClause)).ToList();
                SqlWhereClause whereClause1 = new SqlWhereClause();
                if (emvParamterList != null && emvParamterList.Count > 0)
                {
                    result = _db.Execute(new Sql(string.Format("Update QBPOS.EMVParameter set Timestamp = 0 {0}", whereClause)));
                }
                else
                {
                    result = _db.Execute(new Sql("Update QBPOS.EMVParameter set Timestamp = 0 where DeviceName='L5000' and DeviceSerialNumber is NULL"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Used to get all records from EMVParameter table
        /// </summary>
        /// <returns></returns>
        public IList<EMVParameter> GetAllRecords()
        {
            try
            {
                // Any exception turns into a null result, so callers must check for null before
                // iterating, for example before passing the result to WriteAllRecords, whose
                // foreach would throw on null.
                return _db.Query<EMVParameter>("select * from EMVParameter").ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Used to insert record in EMVParameter table
        /// </summary>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="timeStamp"></param>
        /// <param name="content"></param>
        public int Write(string deviceSerialNumber, string timeStamp, string content, byte IsContactLess, string DeviceName)
        {
            try
            {
                // A null or empty serial is sent through a parameter as the text NULL, not as SQL
                // NULL. Null content and a null device name become empty strings. Returns the
                // number of inserted rows.
                return _db.Execute("Insert into QBPOS.EMVParameter(DeviceSerialNumber, Timestamp, Content,IsContactLess,DeviceName) values (?, ?, ?, ?, ?)", String.IsNullOrEmpty(deviceSerialNumber) ? "NULL" : deviceSerialNumber, timeStamp, content ?? string.Empty, IsContactLess, DeviceName ?? string.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Write default records if does not exists
        /// </summary>
        /// <param name="id"></param>
        /// <param name="deviceSerialNumber"></param>
        /// <param name="timeStamp"></param>
        /// <param name="content"></param>
        /// <param name="IsContactLess"></param>
        /// <param name="DeviceName"></param>
        /// <returns></returns>
        public int WriteDefault(string id, string deviceSerialNumber, string timeStamp, string content, byte IsContactLess, string DeviceName)
        {
            try
            {
                // Uses the SQL Anywhere INSERT ... ON EXISTING UPDATE form, so a row with the same
                // primary key is updated instead of raising a duplicate-key error.
                // DeviceSerialNumber is always the SQL literal NULL here, which gives the rows the
                // NULL-serial fallback queries look for.
                return _db.Execute("Insert into QBPOS.EMVParameter(ID, DeviceSerialNumber, Timestamp, Content,IsContactLess,DeviceName) on existing update values (?, NULL, ?, ?, ?, ?)", id, timeStamp, content ?? string.Empty, IsContactLess, DeviceName ?? string.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used to insert all records in EMVParameter table
        /// </summary>
        /// <param name="emvParameters"></param>
        public void WriteAllRecords(IList<EMVParameter> emvParameters)
        {
            try
            {
                foreach (EMVParameter parameter in emvParameters)
                {
                    // Rows without a serial are skipped. If one Write throws, the loop stops and
                    // the rows inserted before it remain, since no transaction wraps the loop.
                    if (!String.IsNullOrEmpty(parameter.DeviceSerialNumber))
                        Write(parameter.DeviceSerialNumber, parameter.Timestamp, parameter.Content, parameter.IsContactLess, parameter.DeviceName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
