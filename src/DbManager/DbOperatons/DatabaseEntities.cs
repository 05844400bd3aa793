/*
 * Context for the dashboard database, reading the connection string set by DatabaseEntities.Init,
 * not other contexts'.
 */
namespace DbManager.DbOperatons
{
    /// <summary>
    /// The dashboard database.
    /// </summary>
    public class DatabaseEntities : NerpDbContext<DatabaseEntities>
    {
        public DatabaseEntities(bool lazyLoadingEnabled, int commandTimeout) : base(lazyLoadingEnabled, commandTimeout)
        {
        }
    }
}
