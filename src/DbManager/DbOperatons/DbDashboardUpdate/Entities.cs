using System.Data.Entity;

namespace DbManager.DbOperatons.DbDashboardUpdate
{
    /// <summary>
    /// The update-history database, where each app's updates are published.
    /// </summary>
    public class Entities : NerpDbContext<Entities>
    {
        public Entities(bool lazyLoadingEnabled, int commandTimeout) : base(lazyLoadingEnabled, commandTimeout)
        {
        }

        public virtual DbSet<UpdateHistory> UpdateHistory { get; set; }
    }
}
