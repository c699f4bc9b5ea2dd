using System;
using Microsoft.Data.Sqlite;

namespace Mirage
{
    /// <summary>
    /// The SQLite database of track models, in the file named by the setting MIRAGE_DB.
    /// </summary>
    public class Db
    {
        SqliteConnection connection;

        public Db()
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Environment.GetEnvironmentVariable("MIRAGE_DB") ?? "mirage.db";
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
            SqliteCommand create = connection.CreateCommand();
            create.CommandText = "CREATE TABLE IF NOT EXISTS mirage (trackid INTEGER PRIMARY KEY, scms BLOB)";
            create.ExecuteNonQuery();
        }

        public void AddTrack(int trackid, Scms scms)
        {
            SqliteCommand insert = connection.CreateCommand();
            insert.CommandText = "INSERT OR REPLACE INTO mirage (trackid, scms) VALUES ($trackid, $scms)";
            insert.Parameters.AddWithValue("$trackid", trackid);
            insert.Parameters.AddWithValue("$scms", scms.ToBytes());
            insert.ExecuteNonQuery();
        }
    }
}
