using System;
using System.Data;
using MySqlConnector;

namespace Torpeedo.Storage
{
    /// <summary>
    /// One database connection with its parameters. A parameter stays for every later query of
    /// this client; adding a name again replaces its value.
    /// </summary>
    public class DatabaseClient : IDisposable
    {
        private MySqlConnection Connection;
        private MySqlCommand Command;

        public DatabaseClient(MySqlConnection Connection)
        {
            this.Connection = Connection;
            this.Command = Connection.CreateCommand();
        }

        public void AddParamWithValue(string Name, object Value)
        {
            if (Command.Parameters.Contains(Name))
                Command.Parameters[Name].Value = Value;
            else
                Command.Parameters.AddWithValue(Name, Value);
        }

        /// <summary>
        /// The first column of the first row, 0 when there is no row.
        /// </summary>
        public int ReadInt32(string Query)
        {
            Command.CommandText = Query;
            object Result = Command.ExecuteScalar();
            return (Result == null || Result == DBNull.Value) ? 0 : Convert.ToInt32(Result);
        }

        public DataSet ReadDataSet(string Query)
        {
            Command.CommandText = Query;
            DataSet dataSet = new DataSet();
            using (MySqlDataAdapter Adapter = new MySqlDataAdapter(Command))
            {
                Adapter.Fill(dataSet);
            }
            return dataSet;
        }

        public void ExecuteQuery(string Query)
        {
            Command.CommandText = Query;
            Command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Command.Dispose();
            Connection.Dispose();
        }
    }
}
