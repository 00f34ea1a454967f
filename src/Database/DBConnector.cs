using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using MySql.Data.MySqlClient;
using Talvitra.Properties;
using System.Threading;

namespace Talvitra.Database
{
    /// <summary>
    /// Process-wide singleton holding one local and one remote connection. Obtain it through
    /// GetInstance(); both constructors are private.
    /// </summary>
    public class DBConnector
    {
        private DBConnector()
        {
        }

        private DBConnector(DBConnector dbConn)
        {
        }

        public static DBConnector GetInstance()
        {
            return instance;
        }

        private static DBConnector instance = new DBConnector();

        private MySqlConnection mLocalConn;
        private MySqlConnection mRemoteConn;
        private bool mLocalConnected;
        private bool mRemoteConnected;
        private string mLocalConnectionData = "SERVER = " + Settings.Default.TDDBLocalServer + "; UID = db_user; PASSWORD = YOUR_PASSWORD;";
        private string mRemoteConnectionData = "SERVER = " + Settings.Default.TDDBRemoteServer + "; UID = db_user; PASSWORD = YOUR_PASSWORD;";


        //Method should be used to form a connection to TD DB. A connection that is already established is kept
        public void Connect()
        {
            // Each connection is opened only while its flag is false or it is no longer open (a
            // failed Ping() closes it), so an established connection is kept. A failure is
            // swallowed and leaves that flag false, so the next call retries.
            if (mLocalConnected != true || mLocalConn.State != ConnectionState.Open)
            {
                try
                {
                    mLocalConn = Connect(mLocalConnectionData);
                    mLocalConnected = true;
                }
                catch
                {
                    mLocalConnected = false;
                }
            }

            if (mRemoteConnected != true || mRemoteConn.State != ConnectionState.Open)
            {
                try
                {
                    mRemoteConn = Connect(mRemoteConnectionData);
                    mRemoteConnected = true;
                }
                catch
                {
                    mRemoteConnected = false;
                }
            }
        }

        /// <summary>
        /// Opens a new connection and checks it with Ping() after a 100 ms pause. Every failure,
        /// including a false Ping(), is rethrown as CouldNotConnectToDBException with the original
        /// message. The caller owns the returned connection.
        /// </summary>
        public static MySqlConnection Connect(string connectionData, StateChangeEventHandler evtHandler = null)
        {
            int msDefaultWaitAfterConnect = 100;
            
            MySqlConnection result = null;
            try
            {
                result = new MySqlConnection(connectionData);
                // The handler is attached before Open() so that it also sees the transition to the
                // open state.
                if (evtHandler != null)
                    result.StateChange += evtHandler;
                result.Open();
                Thread.Sleep(msDefaultWaitAfterConnect);
                
                // Verify if we have a working connection: An exception will be raised is connection is not established
                if (result.Ping() == false)
                    throw new CouldNotConnectToDBException("Could not connect to the database");

                return result;
            }
            catch (Exception exc)
            {
                result?.Dispose();
                throw new CouldNotConnectToDBException(exc.Message, exc);
            }
        }

        //Method should be used to close a connection to TD DB
        public void Disconnect()
        {
            try
            {
                // The flags are cleared only after Close() succeeds. If the local Close() throws,
                // the remote connection is left as it is and the error is wrapped.
                if (mLocalConnected == true)
                {
                    mLocalConn.Close();
                    mLocalConnected = false;
                }

                if (mRemoteConnected == true)
                {
                    mRemoteConn.Close();
                    mRemoteConnected = false;
                }
            }
            catch (Exception exc)
            {
                throw new CouldNotDisconnectFromTheDBException(exc.Message, exc);
            }
        }

        //Method should be used to send a SQL command to TD DB
        public DataTable sendSQL(string sqlCommand, DatabaseConnection connectionEnum)
        {
            // Connects on every call, which reopens whichever connection is not flagged as
            // connected.
            Connect();

            // Any value other than Remote selects the local connection.
            MySqlConnection myConn = (connectionEnum == DatabaseConnection.Remote) ? mRemoteConn : mLocalConn;

            return sendSQL(sqlCommand, myConn);
        }

        //Method should be used to send a SQL command to TD DB with the certain connection that should be used
        public static DataTable sendSQL(string sqlCommand, MySqlConnection myConn)
        {
            DataTable res = new DataTable();
            bool changeMode = false;
            bool selectMode = false;
            bool insertMode = false;
            
            string updateToken = "update";
            string deleteToken = "delete";
            string insertToken = "insert";
            string selectToken = "select";

            try
            {
                // The test is case-insensitive only through ToLower() and skips leading white space.
                // StartsWith means "selection..." also counts as a select.
                if (sqlCommand.TrimStart().ToLower().StartsWith(selectToken) == true)
                    selectMode = true;

                if (sqlCommand.TrimStart().ToLower().StartsWith(updateToken) == true || sqlCommand.TrimStart().ToLower().StartsWith(deleteToken) == true)
                    changeMode = true;

                if (sqlCommand.TrimStart().ToLower().StartsWith(insertToken) == true)
                    insertMode = true;

                if (myConn != null)
                {
                    if (myConn.Ping() == true)
                    {
                        MySqlDataAdapter da1 = new MySqlDataAdapter();
                        MySqlCommand newCmd = new MySqlCommand();
                        newCmd.CommandText = sqlCommand;
                        newCmd.Connection = myConn;

                        //we get a data table
                        if (selectMode == true)
                        {
                            da1.SelectCommand = newCmd;
                            da1.Fill(res);
                        }

                        //we have changed the DB
                        if ((changeMode == true) || (insertMode == true))
                        {
                            if (changeMode == true)
                            {
                                da1.UpdateCommand = newCmd;
                                da1.UpdateCommand.ExecuteNonQuery();
                                //changes are not need to be returned as a result
                                res = null;
                            }

                            if (insertMode == true)
                            {
                                da1.InsertCommand = newCmd;
                                newCmd.ExecuteNonQuery();

                                res.Columns.Add();
                                DataRow r1 = res.NewRow();
                                // LastInsertedId is read from this command right after execution,
                                // so it reflects only this insert.
                                r1.ItemArray = new object[] { newCmd.LastInsertedId };
                                res.Rows.Add(r1);

                                return res;
                            }
                        }

                        return res;
                    }
                    else
                    {
                        res = null;
                        throw new NoActiveConnectionToDBException("Exception while executing the SQL statement. MySQL Connection lost? '.Ping()' method returns 'false'");
                    }
                }
                else
                {
                    res = null;
                    throw new NoActiveConnectionToDBException("Exception while executing the SQL statement. MySQL Connection Object is null.");
                }
            }
            catch (Exception exc)
            {
                res = null;
                // Connection-loss errors pass through unchanged. Every other error is wrapped in
                // SQLStatementException with the original as inner exception.
                if (exc is NoActiveConnectionToDBException) throw;
                throw new SQLStatementException("Exception while executing the SQL statement. Please see inner exception for more details.", exc);
            }
        }

        /// <summary>
        /// Each dictionary key is passed as the parameter name exactly as given. The result always
        /// has one row holding LastInsertedId, even for updates or deletes. Exceptions from
        /// execution are not wrapped.
        /// </summary>
        public DataTable NonQueryWithParams(string sqlCommand,DatabaseConnection connectionEnum, Dictionary<string,object> parameters)
        {
            // used when not required to return any values from the query
            DataTable returnTable = new DataTable();

            Connect();

            MySqlConnection myConn = (connectionEnum == DatabaseConnection.Remote) ? mRemoteConn : mLocalConn;

            if (myConn != null)
            {
                if (myConn.Ping() == true)
                {
                    MySqlCommand newCmd = new MySqlCommand();
                    newCmd.CommandText = sqlCommand;
                    newCmd.Connection = myConn;

                    foreach (string key in parameters.Keys)
                    {
                        newCmd.Parameters.AddWithValue(key, parameters[key]);
                    }

                    newCmd.ExecuteNonQuery();

                    returnTable.Columns.Add();
                    DataRow r1 = returnTable.NewRow();
                    r1.ItemArray = new object[] { newCmd.LastInsertedId };
                    returnTable.Rows.Add(r1);
                    return returnTable;
                }
                else
                {
                    returnTable = null;
                    throw new NoActiveConnectionToDBException("Exception while executing the SQL statement. MySQL Connection lost? '.Ping()' method returns 'false'");
                }
            }
            else
            {
                returnTable = null;
                throw new NoActiveConnectionToDBException("Exception while executing the SQL statement. MySQL Connection Object is null.");
            }
        }

        //Method create MySQL Command with sqlcmd string and use it to return MySqlDataReader object. Remember in the parent module to close the MySqlDataReader object before call another sendsql or query
        public MySqlDataReader QueryOverDataReader(string sqlcmd, DatabaseConnection connectionEnum)
        {
            MySqlCommand myCmd = new MySqlCommand();
            this.Connect();
            myCmd.Connection = (connectionEnum == DatabaseConnection.Remote) ? mRemoteConn : mLocalConn;
            myCmd.CommandText = sqlcmd;
            return myCmd.ExecuteReader();
        }

        /// <summary>
        /// Closes and disposes a connection created by the static Connect(). It must not be used on
        /// the singleton's own connections, because their flags would stay true.
        /// </summary>
        public static void Disconnect(MySqlConnection myConn)
        {
            myConn.Close();
            myConn.Dispose();
        }
    }

    /// <summary>
    /// The numeric values are explicit, so reordering the members does not change stored or
    /// compared values.
    /// </summary>
    public enum DatabaseConnection
    {
        Local = 0,
        Remote = 1
    }
}
