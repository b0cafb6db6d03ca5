/*
 * Talks to the setup API through a Refit client built on BaseService's authenticated HttpClient,
 * which is created on first use and cached until LogOut. Every call goes through one retry policy,
 * then reports its elapsed ticks as a metrics event. GetResource remembers the serial and stores
 * the result in Resource, whose setter announces the load on the messenger so view models can
 * refresh. Because the cached client carries the token it was built with, LogOut must run after a
 * token change so the next call picks it up.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Cheesebaron.MvxPlugins.DeviceInfo;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using HockeyApp;
using MvvmCross.Plugins.Messenger;
using Polly;
using Refit;
using SetupCompanion.Core.Models;

namespace SetupCompanion.Core.Services
{
    public class NmtSetupClientService : BaseService, INmtSetupClientService
    {
        private ResourceUseV1 _resource;
        private INmtSetupApi _nmtSetupApi;
        private HttpClient _httpClient;
        public bool ShouldRefresh { get; set; }

        public string Serial { get; private set; }




        private Policy RetryPolicy { get; }

        /// <summary>
        /// Assigning a resource publishes LocationLoadedMessage, so subscribers are told after each
        /// successful load.
        /// </summary>
        public ResourceUseV1 Resource
        {
            get => _resource;
            private set
            {
                _resource = value;
                Messenger.Publish(new LocationLoadedMessage(this)
                                                              );
            }
        }



        public NmtSetupClientService(IMvxMessenger messenger, IDeviceInfo deviceInfo, ISettings settings, IAppVersion appVersion)
            : base(messenger, deviceInfo, settings, appVersion)
        {
            // Retries any ApiException except 401, since a bad token will not improve by waiting.
            // Five retries wait 1.25^n seconds: about 1.25, 1.56, 1.95, 2.44 and 3.05 s, roughly
            // 10 s in total before the last failure is rethrown.
            RetryPolicy = Policy.Handle<ApiException>(ex => ex.StatusCode != HttpStatusCode.Unauthorized)
                .WaitAndRetryAsync(
                    5,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(1.25, retryAttempt)),
                    (exception, span) =>
                    {
                        MetricsManager.TrackEvent("APIRetry",
                            new Dictionary<string, string>
                            {["Span"] = span.ToString(), ["Exception"] = exception.ToString()});
                        MvvmCross.Platform.Mvx.Trace("Retrying because of: {0}", exception.Message);
                    });
        }

        private string GetBaseUrl()
        {
            var hostDefinition = GetHostDefinition();
            var baseUrl = $"https://{hostDefinition.ApiHost}/nmtsetup/api";
            MvvmCross.Platform.Mvx.TaggedTrace("NmtSetupClientService", "baseUrl: {0}", baseUrl);
            return baseUrl;
        }

        /// <summary>
        /// The first call needs a stored token because CreateHttpClient throws without one; later
        /// calls reuse the cached client and its headers.
        /// </summary>
        private INmtSetupApi GetRestService()
        {
            if (_nmtSetupApi != null) return _nmtSetupApi;
            var httpClient = CreateHttpClient();
            httpClient.BaseAddress = new Uri(GetBaseUrl());
            _nmtSetupApi = RestService.For<INmtSetupApi>(httpClient);
            _httpClient = httpClient;
            return _nmtSetupApi;
        }

        /// <summary>
        /// Disposes the cached client so the next request builds a fresh one with the current
        /// token.
        /// </summary>
        public void LogOut()
        {
            _nmtSetupApi = null;
            _httpClient?.Dispose();
            _httpClient = null;
        }

        public async Task<UserInfoV1> GetUserInfoAsync(CancellationToken token = default)
        {
            var initialTicks = DateTime.UtcNow.Ticks;
            var service = GetRestService();
            var result = await RetryPolicy.ExecuteAsync(async () => await service.GetUser(token).ConfigureAwait(false)).ConfigureAwait(false);

            // Ticks are 100 ns units, so 15,000,000 ticks in the metric means 1.5 s including
            // retries.
            var endTicks = DateTime.UtcNow.Ticks;
            MetricsManager.TrackEvent("GotUserInfo", new Dictionary<string, string>() { ["UserId"] = result.Id.ToString(), ["Email"] = result.Email },
                new Dictionary<string, double>() { ["TicksElapsed"] = endTicks - initialTicks });

            return result;
            

        }
        /// <summary>
        /// Reloads the last serial set by GetResource(string); it throws if none has been loaded
        /// yet.
        /// </summary>
        public Task<ResourceUseV1> GetResource()
        {
            if (string.IsNullOrEmpty(Serial))
            {
                throw new InvalidOperationException("Serial is empty, cannot reload");
            }

            return GetResource(Serial);
        }

        public async Task<ResourceUseV1> GetResource(string serial)
        {
            if (string.IsNullOrEmpty(serial)) throw new ArgumentNullException(nameof(serial));
            // Accepts either a bare serial or a full oblavel-serial link, which is reduced to the
            // serial first.
            if (serial.StartsWith("oblavel-serial", StringComparison.Ordinal))
            {
                serial = GetSerialFromUrl(serial);
            }

            var initialTicks = DateTime.UtcNow.Ticks;

            // Stored before the request, so a failed load still leaves the serial set for a
            // parameterless reload.
            Serial = serial;
            var service = GetRestService();
            var result = await RetryPolicy.ExecuteAsync(() => service.GetResource(Serial)).ConfigureAwait(false);
            // Going through the property setter is what publishes LocationLoadedMessage.
            Resource = result;
            var endTicks = DateTime.UtcNow.Ticks;
            MetricsManager.TrackEvent("GetResource", new Dictionary<string, string>() { ["ResourceId"] = Resource.Id.ToString(), ["Serial"] = Serial },
                new Dictionary<string, double>() { ["TicksElapsed"] = endTicks - initialTicks });

            return Resource;
        }


        public async Task UpdateLocationAsync(Guid locationId, LocationDetailsV1 location)
        {
            if (locationId == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(locationId), "locationId cannot be Guid.Empty");

            if (location == null) throw new ArgumentNullException(nameof(location));

            var initialTicks = DateTime.UtcNow.Ticks;

            var service = GetRestService();
            await RetryPolicy.ExecuteAsync(() => service.UpdateLocationDetails(locationId, location)).ConfigureAwait(false);
            var endTicks = DateTime.UtcNow.Ticks;
            MetricsManager.TrackEvent("UpdateLocation", new Dictionary<string, string>() { ["LocationId"] = locationId.ToString() },
                new Dictionary<string, double>() { ["TicksElapsed"] = endTicks - initialTicks });
        }

        public async Task UpdateLocationPictureAsync(Guid locationId, byte[] imageBytes)
        {
            if (locationId == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(locationId), "locationId cannot be Guid.Empty");

            if (imageBytes == null) throw new ArgumentNullException(nameof(imageBytes));

            if (imageBytes.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(imageBytes), "Length of image was 0");

            var initialTicks = DateTime.UtcNow.Ticks;
            var service = GetRestService();

            await RetryPolicy.ExecuteAsync(() => service.UpdateLocationPicture(locationId, imageBytes)).ConfigureAwait(false);

            var endTicks = DateTime.UtcNow.Ticks;
            MetricsManager.TrackEvent("UpdateLocationPicture", new Dictionary<string, string>() { ["LocationId"] = locationId.ToString() },
                new Dictionary<string, double>() { ["TicksElapsed"] = endTicks - initialTicks });
        }

        /// <summary>
        /// Uses its own plain HttpClient without auth headers, so the URL must be fetchable
        /// anonymously. A non-success status returns null rather than throwing.
        /// </summary>
        private static async Task<byte[]> InternalDownloadPictureFromUrlAsync(string url)
        {
            using (var httpClient = new HttpClient())
            using (var response = await httpClient.GetAsync(url).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }

            return null;
        }

        public async Task<byte[]> DownloadPictureFromUrlAsync(string url)
        {
            if (string.IsNullOrEmpty(url)) throw new ArgumentNullException(nameof(url));
            // The policy only handles ApiException, which this plain download does not throw, so
            // failures here are not retried.
            return await RetryPolicy.ExecuteAsync(() => InternalDownloadPictureFromUrlAsync(url)).ConfigureAwait(false);
        }
    }
}
