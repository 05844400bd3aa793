/*
 * One shared instance, made at type initialization, carries process-wide settings; both strings
 * stay null until assigned.
 */
namespace Common.GlobalProperties
{
    public class GlobalServerProperty
    {
        private static readonly GlobalServerProperty _instance = new GlobalServerProperty();

        public static GlobalServerProperty Instance()
        {
            return _instance;
        }

        public string UpdateConsoleBasePath { get; set; }
        public string UpdateConsoleVersion { get; set; }
    }
}
