using StandardHelper.Enum;

namespace StandardHelper.Models.Internal
{
    /// <summary>
    /// An installed app, as its *.nerpCfg file in the checker folder describes it.
    /// </summary>
    public class ServiceUpdateModel
    {
        public NerpAppType NerpAppType { get; set; }
        public int Version { get; set; }
        public string Directory { get; set; }
    }
}
