namespace Common
{
    /// <summary>
    /// Logins and database names of the installation; setup.sh creates them on the database server.
    /// </summary>
    public static class GlobalStaticMethods
    {
        public const string UserDb = "nerp";
        public const string PswDb = "nerp";
        public const string ServerDbName = "NerpDashboard";
        public const string CashDbName = "NerpCash";

        public const string AddressDbDashL = "localhost";
        public const string UserDbDashL = UserDb;
        public const string PswDbDashL = PswDb;
        public const string ServerDbNameDashL = "NerpDashboardUpdate";
    }
}
