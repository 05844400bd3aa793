/*
 * Context for the cash database; its connection string comes from NerpCashEntities.Init, separate
 * from other context types.
 */
using DbManager;

namespace DbCashManager
{
    /// <summary>
    /// The cash database.
    /// </summary>
    public class NerpCashEntities : NerpDbContext<NerpCashEntities>
    {
        public NerpCashEntities(bool lazyLoadingEnabled, int commandTimeout) : base(lazyLoadingEnabled, commandTimeout)
        {
        }
    }
}
