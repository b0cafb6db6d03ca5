/*
 * Shorthands for ConfigureAwait(false) on generic and non-generic tasks, so code after the await
 * resumes without returning to the captured synchronization context.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SetupCompanion.Core.Extensions
{
    internal static class TaskExtensions
    {
        public static ConfiguredTaskAwaitable<T> NotOnCapturedContext<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false);
        }

        public static ConfiguredTaskAwaitable NotOnCapturedContext(this Task task)
        {
            return task.ConfigureAwait(false);
        }
    }
}
