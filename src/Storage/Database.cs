using System;
using MySqlConnector;

namespace Torpeedo.Storage
{
    /// <summary>
    /// The database that the settings name; hands out clients on pooled connections.
    /// </summary>
    public class Database
    {
        private string connectionString;

        public Database(string Host, int Port, string Username, string Password, string Name)
        {
            MySqlConnectionStringBuilder Builder = new MySqlConnectionStringBuilder();
            Builder.Server = Host;
            Builder.Port = (uint)Port;
            Builder.UserID = Username;
            Builder.Password = Password;
            Builder.Database = Name;
            Builder.Pooling = true;
            this.connectionString = Builder.ConnectionString;
        }

        /// <summary>
        /// A new client on its own open connection; dispose it to hand the connection back to the pool.
        /// </summary>
        public DatabaseClient GetClient()
        {
            MySqlConnection Connection = new MySqlConnection(connectionString);
            Connection.Open();
            return new DatabaseClient(Connection);
        }
    }
}
