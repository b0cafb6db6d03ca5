/* Stand-in for Plugin.Permissions' CrossPermissions (not served here): the permissions service the
 * app calls. Current is set by the host (the Android part puts its own implementation there) and
 * otherwise defaults to ConfiguredPermissions, which answers as this machine is configured. */
using System.Threading;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        private static IPermissions _current;

        public static IPermissions Current
        {
            get
            {
                var current = Volatile.Read(ref _current);
                if (current != null)
                {
                    return current;
                }

                Interlocked.CompareExchange(ref _current, new ConfiguredPermissions(), null);
                return Volatile.Read(ref _current);
            }
            set => Volatile.Write(ref _current, value);
        }
    }
}
