/*
 * Runs SQL Server commands through ADO.NET. ExecuteDataset fills a DataSet over a connection it
 * creates and disposes itself, while ExecuteNonQuery runs inside the caller's transaction and on
 * that transaction's connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace DorvaRen
{
    internal static class SqlHelper
    {
        static internal DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(conn, null, commandType, commandText, commandParameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                // Clearing detaches the SqlParameter objects, which can belong to only one command
                // at a time, so callers can pass them to another command.
                command.Parameters.Clear();
                return dataSet;
            }
        }

        /// <summary>
        /// The transaction's connection must already be open, and commit and rollback stay with the
        /// caller.
        /// </summary>
        static internal int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            using (SqlCommand command = CreateCommand(transaction.Connection, transaction, commandType, commandText, commandParameters))
            {
                int rowsAffected = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rowsAffected;
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection, transaction) { CommandType = commandType };
            // A null parameter array gives a command with no parameters.
            if (commandParameters != null)
            {
                command.Parameters.AddRange(commandParameters);
            }
            return command;
        }
    }
}
