/*
 * A contract for the app-level setup client. It offers async calls for user info, resource lookup,
 * location and picture updates and downloading a picture by URL, plus the current serial and
 * resource, extracting a serial from a URL, log-out and a refresh flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;

namespace SetupCompanion.Core.Services
{
    public interface INmtSetupClientService
    {
        Task<UserInfoV1> GetUserInfoAsync(CancellationToken token = new CancellationToken());
        Task<ResourceUseV1> GetResource(string serial);
        Task<ResourceUseV1> GetResource();
        Task UpdateLocationAsync(Guid locationId, LocationDetailsV1 location);
        Task UpdateLocationPictureAsync(Guid locationId, byte[] imageBytes);
        Task<byte[]> DownloadPictureFromUrlAsync(string url);

        string Serial { get; }
        string GetSerialFromUrl(string url);
        ResourceUseV1 Resource { get; }
        void LogOut();
        bool ShouldRefresh { get; set; }
    }
}
