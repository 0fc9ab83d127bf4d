// Stand-in for the scraping engine's database layer (not the product's code): the engine's local
// database (type DUZONSCF) as a SQLite file through Mono.Data.Sqlite. A database file that does
// not exist yet is created from the schema script of the same name with the extension ".sql"
// beside it (for DSDM: DSDM.sql), when there is one.
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Melralia.BizOn.Scraping.UI.Framework.Database
{
    public class DatabaseManager
    {
        public enum DatabaseTypeList
        {
            DUZONSCF
        }

        private readonly string _ConnectString;

        public DatabaseManager(string connectString, DatabaseTypeList type)
        {
            _ConnectString = connectString;

            string path = new SqliteConnectionStringBuilder(connectString).DataSource;
            string schema = Path.ChangeExtension(path, ".sql");

            if (!File.Exists(path) && File.Exists(schema))
            {
                Fill(File.ReadAllText(schema));
            }
        }

        /// <summary>Runs every statement of the script; returns the rows of the first one that selects any (an empty table otherwise).</summary>
        public DataTable Fill(string query)
        {
            DataTable dt = new DataTable();

            using (SqliteConnection connection = new SqliteConnection(_ConnectString))
            {
                connection.Open();

                using (SqliteCommand command = new SqliteCommand(query, connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    dt.Load(reader);
                }
            }

            return dt;
        }
    }
}
