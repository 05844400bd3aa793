using System.Data.Entity;

namespace DbManager
{
    /// <summary>
    /// An EF context whose connection string Init keeps, one for each context type.
    /// </summary>
    public abstract class NerpDbContext<TContext> : DbContext where TContext : NerpDbContext<TContext>
    {
        private static string _connectionString;

        public static void Init(string address, string user, string psw, string dbName)
        {
            _connectionString = $"Server={address};Database={dbName};User Id={user};Password={psw}";
        }

        protected NerpDbContext(bool lazyLoadingEnabled, int commandTimeout) : base(_connectionString)
        {
            Configuration.LazyLoadingEnabled = lazyLoadingEnabled;
            Database.CommandTimeout = commandTimeout;
        }
    }
}
