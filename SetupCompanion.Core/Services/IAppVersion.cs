/*
 * A contract that exposes the app's version as a read-only string.
 */
namespace SetupCompanion.Core.Services
{
    public interface IAppVersion
    {
        string AppVersion { get; }
    }
}
