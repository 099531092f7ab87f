/*
 * Runs one SQL command, either text or a stored procedure, on a SqlConnection, and returns either
 * the number of rows affected or a filled DataSet. The overloads that take a connection build the
 * command through PrepareCommand, which opens the connection when needed and attaches the
 * parameters. They then close the connection in a finally block, whether the command succeeds or
 * throws. The overload that takes a connection string only wraps it in a new connection and hands
 * it to the connection overload of ExecuteNonQuery.
 */
namespace SELNOLOR.Domain.Basic.DAL
{
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// The project's data-access helper: opens the connection it is handed, runs the text or stored
    /// procedure with the caller's SqlParameter objects (so output parameters come back in them),
    /// and closes the connection again.
    /// </summary>
    public sealed class SqlHelper
    {
        private SqlHelper() { }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            return ExecuteNonQuery(new SqlConnection(connectionString), commandType, commandText, commandParameters);
        }

        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            try
            {
                using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
                {
                    return command.ExecuteNonQuery();
                }
            }
            finally
            {
                // Closing here also closes a connection the caller opened beforehand, so each call
                // leaves the connection closed and the next call reopens it.
                connection.Close();
            }
        }

        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            try
            {
                using (SqlCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataSet ds = new DataSet();
                    // Fill puts each result set in its own table, named Table, Table1 and so on.
                    adapter.Fill(ds);
                    return ds;
                }
            }
            finally
            {
                connection.Close();
            }
        }

        private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            // Checking the state first lets a caller pass a connection that is already open.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                command.Parameters.AddRange(commandParameters);
            }
            return command;
        }
    }
}
