/*
 * A contract that registers for notifications on one item, identified by type and id, with one or
 * several notification types, and that unregisters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SetupCompanion.Core.Services
{
    public interface INotificationService
    {
        Task RegisterAsync(string itemType, Guid itemId, string notificationType);
        Task RegisterAsync(string itemType, Guid itemId, IList<string> notificationTypes);
        Task UnregisterAsync();
    }
}
