/*
 * Holds a static OEM and project name pair and looks up the name of that project's database.
 * Setting either property to a value that differs from the current one sets a shared change flag.
 * GetProjectDB queries the remote connection for the project's number and formats it into a
 * database name. It stores that name in mDatabaseName. The stored name is returned without a query
 * only while the flag has never been set and a name is already stored.
 */
using System.Data;
using Talvitra.Database;
using MySql.Data.MySqlClient;

namespace Talvitra.ProjectInfo
{
    public static class ProjectInformation
    {
        static private string mDatabaseName = string.Empty;
        /// <summary>
        /// Set by either setter on a real change. Nothing in this class clears it, so once it is
        /// set every later GetProjectDB call queries again.
        /// </summary>
        static private bool mProjectChanged = false;
        static private string mOEM = string.Empty;
        static private string mProject = string.Empty;
        static public string OEM
        {
            get { return mOEM; }
            set
            {
                if (mOEM != value)
                {
                    mProjectChanged = true;
                }
                mOEM = value;
            }
        }
        static public string Project
        {
            get { return mProject; }
            set
            {
                if (mProject != value)
                {
                    mProjectChanged = true;
                }
                mProject = value;
            }
        }
        static public string GetProjectDB()
        {
            if (mProjectChanged || (mDatabaseName == string.Empty))
            {
                // Both values are passed through MySqlHelper.EscapeString before being placed
                // between quotes, and a null value is treated as an empty string.
                string query_string = "SELECT ProjectTmsID FROM db_ta_p0001.tbl_OEM_Projects WHERE ProjectName = '" + MySqlHelper.EscapeString(mProject ?? string.Empty) + "' AND OemName = '" + MySqlHelper.EscapeString(mOEM ?? string.Empty) + "'";
                DataTable tmp_table = DBConnector.GetInstance().sendSQL(query_string, DatabaseConnection.Remote);
                // A number of 7 gives "db_ta_p0007", and 12345 gives "db_ta_p12345" because the
                // format only pads. An empty result table makes Rows[0] throw, and mDatabaseName
                // keeps its old value.
                mDatabaseName = "db_ta_p" + string.Format("{0:0000}",tmp_table.Rows[0].ItemArray[0]);
            }
            return mDatabaseName;
        }
    }
}
