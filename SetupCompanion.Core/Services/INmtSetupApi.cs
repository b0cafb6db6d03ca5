/*
 * A Refit interface for the setup HTTP API. It fetches a resource by serial, puts location details
 * and a location image by id, and gets the current user, and each call takes an optional
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;
using Refit;

namespace SetupCompanion.Core.Services
{
    /// <summary>
    /// These headers apply to every method declared in the interface.
    /// </summary>
    [Headers("Accept: application/json", "Accept-Charset: UTF-8", "ContentType: application/json; charset=utf-8")]
    public interface INmtSetupApi
    {
        /// <summary>
        /// The serial argument fills the {serial} route segment; the id arguments below fill {id}
        /// the same way.
        /// </summary>
        [Get("/serial/{serial}")]
        Task<ResourceUseV1> GetResource(string serial, CancellationToken cancellationToken = default(CancellationToken));
        
        [Put("/location/{id}")]
        Task UpdateLocationDetails(Guid id, [Body] LocationDetailsV1 location, CancellationToken cancellationToken = default(CancellationToken));
        
        /// <summary>
        /// Sent as multipart form data, with the byte array attached under the file name image.png.
        /// </summary>
        [Put("/image/{id}")]
        [Multipart]
        Task UpdateLocationPicture(Guid id, [AttachmentName("image.png")] byte[] data, CancellationToken cancellationToken = default(CancellationToken));
        
        [Get("/user")]
        Task<UserInfoV1> GetUser(CancellationToken cancellationToken = default(CancellationToken));
    }
}
