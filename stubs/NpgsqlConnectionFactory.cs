// Stand-in for EF6's PostgreSQL provider package, which is not served here: PostgreSQL stands in for SQL Server.
// It makes Npgsql connections for the contexts' connection strings, and NerpDbConfiguration sets it as EF's
// default connection factory (EF finds a DbConfiguration in the contexts' assembly by itself).
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Npgsql;

namespace Stubs
{
    public class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }

    public class NerpDbConfiguration : DbConfiguration
    {
        public NerpDbConfiguration()
        {
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
        }
    }
}
