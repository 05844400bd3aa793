/*
 * Sends raw SQL through an EF6 context's own connection and returns the provider's affected-row
 * count; a connection it opens stays open afterwards.
 */
using System.Data;
using System.Data.Entity;

namespace DbManager.DbOperatons
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Runs one SQL batch on the context's connection, opening it when closed.
        /// </summary>
        public static int ExecuteNonQuery(this Database database, string sql)
        {
            var connection = database.Connection;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // A context built with commandTimeout 120 runs the batch with 120 seconds; an
                // unset timeout keeps the provider default.
                command.CommandTimeout = database.CommandTimeout ?? command.CommandTimeout;
                return command.ExecuteNonQuery();
            }
        }
    }
}
