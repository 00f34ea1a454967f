/*
 * Integration tests for the DBConnector singleton and ProjectInformation's database lookup, run
 * against a live server. Both named connections point at the same host before first use, so a row
 * written through one can be read through the other. Each test builds its own rows in
 * tbl_OEM_Projects and finds them by the id its insert returns.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Talvitra.Database;
using Talvitra.ProjectInfo;
using Talvitra.Properties;
using Xunit;

namespace Talvitra.Tests
{
    // Needs the MariaDB server that test.sh starts on 127.0.0.1:3306 with the schema loaded.
    public class DatabaseTests
    {
        private const string Table = "db_ta_p0001.tbl_OEM_Projects";

        static DatabaseTests()
        {
            // Mono reads no user settings from a config file, so both servers are set here,
            // before anything touches DBConnector.
            Settings.Default.TDDBLocalServer = "127.0.0.1";
            Settings.Default.TDDBRemoteServer = "127.0.0.1";
        }

        /// <summary>
        /// Each access calls GetInstance; the tests expect one shared connector, since a Disconnect
        /// on it is followed by further queries.
        /// </summary>
        private static DBConnector Db => DBConnector.GetInstance();

        private static int Insert(string project, string oem)
        {
            var parameters = new Dictionary<string, object> { { "@project", project }, { "@oem", oem } };
            // Values go in as parameters, so names holding quotes such as O'Brien need no
            // escaping; the first cell of the result is the new ProjectTmsID.
            var result = Db.NonQueryWithParams("INSERT INTO " + Table + " (ProjectName, OemName) VALUES (@project, @oem)", DatabaseConnection.Remote, parameters);
            return Convert.ToInt32(result.Rows[0][0]);
        }

        [Fact]
        public void SendSqlSelectsInsertsAndUpdatesOnBothConnections()
        {
            foreach (var connection in new[] { DatabaseConnection.Remote, DatabaseConnection.Local })
            {
                // Distinct names per pass, SendRemote and SendLocal, keep each pass from matching
                // the other's row.
                var name = "Send" + connection;
                var inserted = Db.sendSQL("INSERT INTO " + Table + " (ProjectName, OemName) VALUES ('" + name + "', 'OEM')", connection);
                var id = Convert.ToInt32(inserted.Rows[0][0]);
                var select = "SELECT ProjectTmsID, OemName FROM " + Table + " WHERE ProjectName = '" + name + "'";
                var rows = Db.sendSQL(select, connection);
                Assert.Equal(1, rows.Rows.Count);
                Assert.Equal(id, Convert.ToInt32(rows.Rows[0][0]));

                // UPDATE and DELETE come back as null, while INSERT and SELECT return a table.
                Assert.Null(Db.sendSQL("UPDATE " + Table + " SET OemName = 'Changed' WHERE ProjectTmsID = " + id, connection));
                Assert.Equal("Changed", Db.sendSQL(select, connection).Rows[0]["OemName"]);

                // Leading whitespace must not stop the statement from running as a SELECT that
                // returns rows.
                Assert.Equal(1, Db.sendSQL("  " + select, connection).Rows.Count);
                Assert.Null(Db.sendSQL("DELETE FROM " + Table + " WHERE ProjectTmsID = " + id, connection));
                Assert.Equal(0, Db.sendSQL(select, connection).Rows.Count);
            }
        }

        [Fact]
        public void ParametersReaderAndReconnect()
        {
            var id = Insert("Params", "OEM");
            Assert.True(id > 0);
            // Reads on Local the row inserted on Remote; the second Read must be false because the
            // id matches a single row.
            using (var reader = Db.QueryOverDataReader("SELECT ProjectName FROM " + Table + " WHERE ProjectTmsID = " + id, DatabaseConnection.Local))
            {
                Assert.True(reader.Read());
                Assert.Equal("Params", reader.GetString(0));
                Assert.False(reader.Read());
            }

            Db.Disconnect();
            // After Disconnect, the next query must open its connection again by itself.
            Assert.Equal(1, Db.sendSQL("SELECT * FROM " + Table + " WHERE ProjectTmsID = " + id, DatabaseConnection.Remote).Rows.Count);

            // A connection that the server closes is reported once and then opened again.
            var connectionId = Db.sendSQL("SELECT CONNECTION_ID()", DatabaseConnection.Local).Rows[0][0];
            using (var other = DBConnector.Connect("SERVER = 127.0.0.1; UID = db_user; PASSWORD = YOUR_PASSWORD;"))
            {
                var kill = new MySqlCommand("KILL @id", other);
                kill.Parameters.AddWithValue("@id", connectionId);
                kill.ExecuteNonQuery();
            }
            Assert.Throws<NoActiveConnectionToDBException>(() => Db.sendSQL("SELECT 1", DatabaseConnection.Local));
            Assert.Equal(1, Db.sendSQL("SELECT 1", DatabaseConnection.Local).Rows.Count);
        }

        [Fact]
        public void ErrorPaths()
        {
            // Nothing listens on port 1, so opening fails with CouldNotConnectToDBException.
            Assert.Throws<CouldNotConnectToDBException>(() => DBConnector.Connect("SERVER = 127.0.0.1; PORT = 1; UID = db_user; PASSWORD = YOUR_PASSWORD;"));
            // The cast selects the static overload that takes a MySqlConnection; a null one counts
            // as no active connection.
            Assert.Throws<NoActiveConnectionToDBException>(() => DBConnector.sendSQL("SELECT 1", (MySqlConnection)null));

            // Server-side errors arrive as SQLStatementException carrying the MySqlException,
            // whose message names the missing table.
            var e = Assert.Throws<SQLStatementException>(() => Db.sendSQL("SELECT * FROM db_ta_p0001.no_such_table", DatabaseConnection.Remote));
            Assert.Contains("no_such_table", Assert.IsType<MySqlException>(e.InnerException).Message);
        }

        [Fact]
        public void GetProjectDBNamesTheProjectDatabase()
        {
            var alpha = Insert("Alpha", "ACME");
            var beta = Insert("Beta", "ACME");
            var quoted = Insert("O'Brien", "ACME");

            ProjectInformation.OEM = "ACME";
            ProjectInformation.Project = "Alpha";
            // The database name is db_ta_p plus the row id padded to four digits: id 7 gives
            // db_ta_p0007.
            Assert.Equal("db_ta_p" + alpha.ToString("0000"), ProjectInformation.GetProjectDB());
            ProjectInformation.Project = "Beta";
            Assert.Equal("db_ta_p" + beta.ToString("0000"), ProjectInformation.GetProjectDB());
            ProjectInformation.Project = "O'Brien";
            Assert.Equal("db_ta_p" + quoted.ToString("0000"), ProjectInformation.GetProjectDB());

            ProjectInformation.Project = "No such project";
            // An unknown project has no row, and the lookup must throw rather than return a name.
            Assert.ThrowsAny<Exception>(() => ProjectInformation.GetProjectDB());
        }
    }
}
