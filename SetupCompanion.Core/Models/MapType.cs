/*
 * Map display types with fixed, non-consecutive values 0, 2 and 4.
 */
namespace SetupCompanion.Core.Models
{
    public enum MapType
    {
        Normal = 0,
        Satellite = 2,
        Hybrid = 4
    }
}
