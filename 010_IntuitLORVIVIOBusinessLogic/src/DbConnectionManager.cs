/*
 * Owns the single process-wide SAConnection and the PetaPoco Database wrapped around it. Callers
 * reach it through the lazily created Instance and call Init with a connection string to open the
 * connection. They then read DbConnection and Connected, and call CloseConnection to tear it down.
 * BusinessLogicProvider.Init reads DbConnection from here, so it needs a successful Init first. A
 * wrong user ID or password is reported by returning false; any other error while opening is
 * logged, shown in a message box and rethrown.
 */
using System;
using System.Windows.Forms;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;
using Sap.Data.SQLAnywhere;

namespace Intuit.LORVIVIO.BusinessLogic
{
    public class DbConnectionManager
    {
        #region Private member
        private static DbConnectionManager _instance;
        private SAConnection _saConnection = null;
        private Database _dbConnection = null;
        private bool _connected = false;
        private readonly Logger _logger;

        #endregion

        #region Public method

        /// <summary>
        /// give initialization call for database connection manager
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public bool Init(string connectionString)
        {
            // Appends idle=0, the SQL Anywhere connection parameter that turns off the idle
            // timeout, so an unused long-lived connection is not dropped.
            connectionString += ";idle=0";
            try
            {
                Database.PocoData.CleanCache();
                _logger.Debug("****Start DbConnectionManager.Init()***");
                _saConnection = new SAConnection(connectionString);
                _saConnection.Open();
                _dbConnection = new Database(_saConnection);
				// Sets a temporary option before any other statement runs. A temporary option
				// lasts only for this connection, so it is set again on every Init.
				_dbConnection.Execute(new Sql("SET TEMPORARY OPTION CONNECTION_AUTHENTICATION=\"Company=Example Retail Inc.;Application=QuickBooks Point of Sale;Signature=<connection-authentication-signature>\"", null));
				// Turned off so that statements written with '?' placeholders, as in
				// DocumentDesignLogic and EMVParameterBusinessLogic, reach the driver as
				// positional parameters.
				_dbConnection.EnableNamedParams = false;
                _connected = true;
                _logger.Debug("****End DbConnectionManager.Init()***");
                return true;
            }
            catch (Exception ex)
            {
                // Only this exact message text counts as a credential failure; any other wording
                // goes to the error branch, which shows a message box and rethrows.
                if (ex.Message.Equals("Invalid user ID or password"))
                {
                    _logger.Warn("Invalid user ID or password while connecting to DB, Retrying...");
                    return false;
                }
                else
                {
                    _logger.Error("Error while opening up DB connection. Error: " + ex);
                    MessageBox.Show("Sorry, QuickBooks Desktop Point of Sale encountered an error.\r\nDetails: " + ex.Message + "\r\n\r\nPlease restart the application. If the problem persists, please contact technical support.");
                    throw;
                }
            }            
        }

        /// <summary>
        /// Used to close the connection
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (_dbConnection!= null)
                {
                    // Connected is cleared first, then the Database wrapper is disposed before the
                    // underlying SAConnection is closed and disposed. Exceptions raised during
                    // teardown do not leave this method.
                    _connected = false;
                    _dbConnection.Dispose();
                    _dbConnection = null;

                    _saConnection.Close();
                    _saConnection.Dispose();
                    _saConnection = null;
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                _saConnection = null;
            }
        }
        #endregion

        #region Constructor
        private DbConnectionManager()
        {
            _logger = new Logger(GetType());
        }
        #endregion

        #region Db connection instance.
        private static Object savelock = new Object();
        public static DbConnectionManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // managers.
                if (_instance == null)
                {
                    lock (savelock)
                    {
                        if (_instance == null)
                        {
                            _instance = new DbConnectionManager();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region prop
        public Database DbConnection
        {
            get { return _dbConnection; }
        }

        public bool Connected
        {
            get { return _connected; }
        }
        #endregion
    }
}
