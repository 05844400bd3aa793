/*
 * Kinds of update an app can receive, each pinned to a fixed integer.
 */
namespace Common.Enum
{
    public enum UpdateType
    {
        Software = 0,
        SqlStructure = 1,
        SqlData = 2,
        Files = 3
    }
}
