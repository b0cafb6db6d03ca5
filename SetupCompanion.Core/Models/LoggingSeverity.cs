/*
 * Logging severity levels Info, Warning and Error, with the implicit values 0, 1 and 2.
 */
namespace SetupCompanion.Core.Models
{
    public enum LoggingSeverity
    {
        Info,
        Warning,
        Error
    }
}
