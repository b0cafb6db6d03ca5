/* Stand-in for the NMT Setup API and its sign-in server (the maker's web services, not in this
 * repository), written from the app's callers. HTTPS on 127.0.0.1 with the committed localhost
 * certificate. GET /sso/login?user=NAME redirects to /sso/callback with a token it issues, its
 * expiry and the scheme that BaseService sends; the routes of INmtSetupApi under /nmtsetup/api
 * answer only that token. Users, locations and resources (by serial) come from data.json; location
 * and picture changes are kept in memory; pictures are served at /nmtsetup/images/{locationId}. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1;

namespace NmtSetup
{
    public class NmtSetupServer : IDisposable
    {
        /// <summary>The authorization scheme of the tokens (the one BaseService sends).</summary>
        public const string Scheme = "SOLRALORAppAutV2";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly object _gate = new object();
        private readonly Dictionary<string, (UserInfoV1 User, DateTime Expiry)> _tokens = new Dictionary<string, (UserInfoV1, DateTime)>();
        private readonly Dictionary<Guid, (string Type, byte[] Bytes)> _images = new Dictionary<Guid, (string, byte[])>();
        private Data _data;
        private WebApplication _app;

        public int Port { get; private set; }

        public string Host => $"localhost:{Port}";

        /// <summary>Starts the server on 127.0.0.1 at the port (0: one the system chooses).</summary>
        public static NmtSetupServer Start(int port = 0)
        {
            var dir = Path.GetDirectoryName(typeof(NmtSetupServer).Assembly.Location);
            var server = new NmtSetupServer { _data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(dir, "data.json"))) };
            foreach (var resource in server._data.Resources.Values)
            {
                resource.Binding.ResourceId = resource.Id;
            }

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir });
            builder.Logging.ClearProviders();
            var cert = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "localhost.crt"), Path.Combine(dir, "localhost.key"));
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
            var app = server._app = builder.Build();
            app.Use((c, next) => c.Request.Path.StartsWithSegments("/nmtsetup/api") && server.Authorize(c) == null
                ? Text(c, 401, "Not signed in")
                : next(c));
            app.MapGet("/sso/login", server.LogIn);
            app.MapGet("/sso/logout", c => Text(c, 200, "Signed out"));
            app.MapGet("/sso/callback", c => Text(c, 200, "Signed in"));
            app.MapGet("/nmtsetup/api/serial/{serial}", server.GetResource);
            app.MapPut("/nmtsetup/api/location/{id}", server.UpdateLocation);
            app.MapPut("/nmtsetup/api/image/{id}", server.UpdatePicture);
            app.MapGet("/nmtsetup/api/user", c => server.Reply(c, (UserInfoV1)c.Items["user"]));
            app.MapGet("/nmtsetup/images/{id}", server.GetPicture);
            app.StartAsync().GetAwaiter().GetResult();
            server.Port = new Uri(app.Urls.First()).Port;
            return server;
        }

        /// <summary>Runs the server until it is stopped (Ctrl+C, SIGTERM): at the port given as
        /// argument, else the port of NMTSETUP_LOCAL_HOST, else 5443.</summary>
        public static void Main(string[] args)
        {
            var host = Environment.GetEnvironmentVariable("NMTSETUP_LOCAL_HOST");
            var port = args.Length > 0 ? int.Parse(args[0])
                : host != null && host.Contains(':') ? int.Parse(host.Substring(host.LastIndexOf(':') + 1)) : 5443;
            using (var server = Start(port))
            {
                Console.WriteLine($"NMT Setup API stand-in on https://{server.Host}");
                server._app.WaitForShutdown();
            }
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>The user of a token this server issued, from "Authorization: SCHEME TOKEN"; null otherwise.</summary>
        private UserInfoV1 Authorize(HttpContext c)
        {
            if (!AuthenticationHeaderValue.TryParse(c.Request.Headers.Authorization, out var header)
                || !string.Equals(header.Scheme, Scheme, StringComparison.OrdinalIgnoreCase) || header.Parameter == null)
            {
                return null;
            }

            lock (_gate)
            {
                var user = _tokens.TryGetValue(header.Parameter, out var t) && t.Expiry > DateTime.UtcNow ? t.User : null;
                c.Items["user"] = user;
                return user;
            }
        }

        private Task LogIn(HttpContext c)
        {
            string name = c.Request.Query["user"];
            if (name == null || !_data.Users.TryGetValue(name, out var user))
            {
                return Text(c, 401, $"Unknown user '{name}'");
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            var expiry = DateTime.UtcNow.AddHours(12);
            lock (_gate)
            {
                _tokens[token] = (user, expiry);
            }

            c.Response.Redirect($"https://{c.Request.Host}/sso/callback?token={token}&expiry={Uri.EscapeDataString(expiry.ToString("s"))}&scheme={Scheme}");
            return Task.CompletedTask;
        }

        private Task GetResource(HttpContext c)
        {
            var started = DateTime.UtcNow;
            lock (_gate)
            {
                if (!_data.Resources.TryGetValue((string)c.Request.RouteValues["serial"], out var resource))
                {
                    return Text(c, 404, "Unknown serial");
                }

                var location = resource.Location = _data.Locations.First(l => l.Id == resource.Binding.LocationId);
                location.ImageUrl = _images.ContainsKey(location.Id) ? $"https://{c.Request.Host}/nmtsetup/images/{location.Id}" : null;
                resource.OtherResources = _data.Resources
                    .Where(o => o.Value != resource && o.Value.Binding.LocationId == location.Id)
                    .Select(o => new OtherResourceV1 { Name = o.Value.Name, Resource = new ResourceV1 { Serial = o.Key, Type = o.Value.Type }, Binding = o.Value.Binding })
                    .ToList();
                resource.ProcessingTime = (long)(DateTime.UtcNow - started).TotalMilliseconds;
                return Reply(c, resource);
            }
        }

        private async Task UpdateLocation(HttpContext c)
        {
            LocationDetailsV1 details;
            try
            {
                details = JsonConvert.DeserializeObject<LocationDetailsV1>(await new StreamReader(c.Request.Body).ReadToEndAsync());
            }
            catch (JsonException)
            {
                details = null;
            }

            lock (_gate)
            {
                var location = FindLocation(c);
                if (location == null || details == null)
                {
                    c.Response.StatusCode = location == null ? 404 : 400;
                    return;
                }

                if (details.UpdatePosition)
                {
                    location.Position = details.Position;
                }

                if (details.UpdateDescription)
                {
                    location.Description = details.Description;
                }
            }

            c.Response.StatusCode = 204;
        }

        private async Task UpdatePicture(HttpContext c)
        {
            var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files.FirstOrDefault() : null;
            var bytes = new MemoryStream();
            if (file != null)
            {
                await file.CopyToAsync(bytes);
            }

            lock (_gate)
            {
                var location = FindLocation(c);
                c.Response.StatusCode = location == null ? 404 : bytes.Length == 0 ? 400 : 204;
                if (c.Response.StatusCode == 204)
                {
                    _images[location.Id] = (file.ContentType ?? "application/octet-stream", bytes.ToArray());
                }
            }
        }

        private Task GetPicture(HttpContext c)
        {
            (string Type, byte[] Bytes) image;
            lock (_gate)
            {
                if (!Guid.TryParse((string)c.Request.RouteValues["id"], out var id) || !_images.TryGetValue(id, out image))
                {
                    return Text(c, 404, "No picture");
                }
            }

            c.Response.ContentType = image.Type;
            return c.Response.Body.WriteAsync(image.Bytes, 0, image.Bytes.Length);
        }

        private LocationV1 FindLocation(HttpContext c)
        {
            return Guid.TryParse((string)c.Request.RouteValues["id"], out var id) ? _data.Locations.FirstOrDefault(l => l.Id == id) : null;
        }

        private Task Reply(HttpContext c, PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1.RootBaseInfo body)
        {
            string json;
            lock (_gate)
            {
                body.Time = DateTime.UtcNow;
                body.HostVersion = typeof(NmtSetupServer).Assembly.GetName().Version?.ToString();
                json = JsonConvert.SerializeObject(body, JsonSettings);
            }

            c.Response.ContentType = "application/json; charset=utf-8";
            return c.Response.WriteAsync(json);
        }

        private static Task Text(HttpContext c, int status, string text)
        {
            c.Response.StatusCode = status;
            return c.Response.WriteAsync(text);
        }

        private class Data
        {
            public Dictionary<string, UserInfoV1> Users;
            public List<LocationV1> Locations;
            public Dictionary<string, ResourceUseV1> Resources;
        }
    }
}
