/*
 * Tests SiteReader against a listing JSON and a small local HTTP server. The constructor borrows a
 * free loopback port from a TcpListener, starts an HttpListener on it and runs Serve in the
 * background. Serve answers paths from the pages table and returns 404 for any other path. Dispose
 * closes the listener, which ends the loop, and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrutalLegendModManager.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class SiteReaderTests : IDisposable
    {
        const string K1 = "aaaa1111", K2 = "bbbb2222";
        static readonly string H1 = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes("zip1")));
        static readonly string H2 = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes("inner")));
        /// <summary>
        /// Files join to keys by 'k': /Maps/a.zip points to K1, which has one inner file in a
        /// subfolder, and /b.zip points to K2, which has none. The hashes are Base64 SHA-1 digests,
        /// the form FromBase64Hash reads.
        /// </summary>
        static readonly string Listing = "{'keys':{'" + K1 + "':{'size':10,'mod':20,'hash':'" + H1 + "','inner':{'sub/Man_Gfx.~p':'" + H2 + "'}},"
            + "'" + K2 + "':{'size':5,'mod':6,'hash':'" + H2 + "','inner':{}}},"
            + "'files':{'/Maps/a.zip':{'dir':'/Maps','file':'a.zip','desc':'Map A','k':'" + K1 + "'},'/b.zip':{'dir':'','file':'b.zip','desc':'','k':'" + K2 + "'}}}";

        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly HttpListener listener = new HttpListener();
        readonly int port;
        readonly Dictionary<string, string> pages = new Dictionary<string, string> { ["/mods.json"] = Listing, ["/bad.json"] = "not json", ["/x"] = "hello", ["/mod.zip"] = new string('z', 200000) };

        public SiteReaderTests()
        {
            Directory.CreateDirectory(dir);
            // Port 0 lets the system pick a free port; it is read back and released so
            // HttpListener can bind to it.
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                // GetContextAsync throws once the listener is closed, and the catch turns that
                // into the end of the loop.
                try { c = await listener.GetContextAsync(); } catch { return; }
                if (pages.TryGetValue(c.Request.Url.AbsolutePath, out var body))
                {
                    var b = Encoding.UTF8.GetBytes(body);
                    await c.Response.OutputStream.WriteAsync(b, 0, b.Length);
                }
                else { c.Response.StatusCode = 404; }
                c.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        string Url(string path, string scheme = "http") => scheme + "://127.0.0.1:" + port + path;

        [Fact]
        public void GetZipFiles_JoinsFilesToKeys()
        {
            var zips = SiteReader.GetZipFiles(JObject.Parse(Listing));
            Assert.Equal(new[] { "/Maps/a.zip", "/b.zip" }, zips.Select(x => x.DownloadKey));
            // Looking up a key in different case shows that ByKey ignores case.
            var a = zips.ByKey("/maps/A.zip");
            Assert.Equal(("/Maps", "a.zip", "Map A"), (a.Dir, a.ZipFilename, a.Desc));
            Assert.Equal((K1, 10L, 20L), (a.Info.Key, a.Info.Size, a.Info.ModTime));
            Assert.True(a.Info.ZipHash.IsSameHash(SimpleHash.FromBase64Hash(H1, HashAlgorithmName.SHA1)));
            var inner = Assert.Single(a.Info.InnerFiles);
            // DirectPath keeps the folder, while FilenameOnly holds only the name.
            Assert.Equal(("sub/Man_Gfx.~p", "Man_Gfx.~p"), (inner.DirectPath, inner.FilenameOnly));
            Assert.True(inner.Sha1.IsSameHash(SimpleHash.FromBase64Hash(H2, HashAlgorithmName.SHA1)));
            Assert.Equal((K2, 5L), (zips.ByKey("/b.zip").Info.Key, zips.ByKey("/b.zip").Info.Size));
        }

        [Fact]
        public void GetZipFiles_ErrorValueIsThrownAsItsMessage()
        {
            var j = JObject.Parse(Listing);
            j["error"] = "Site is down for maintenance";
            // An "error" value wins over otherwise valid data and becomes the exception message
            // unchanged.
            Assert.Equal("Site is down for maintenance", Assert.ThrowsAny<Exception>(() => SiteReader.GetZipFiles(j)).Message);
        }

        [Fact]
        public void GetZipFiles_FileNamingMissingKeyFails()
        {
            var j = JObject.Parse(Listing);
            j["files"]["/b.zip"]["k"] = "cccc3333";
            // ToList enumerates every file, so the unknown key is reached even if the result is
            // produced lazily.
            Assert.Contains("cccc3333", Assert.ThrowsAny<Exception>(() => SiteReader.GetZipFiles(j).ToList()).Message);
        }

        [Fact]
        public async Task ReadSite_ReadsListingFromWebsite_AndReportsBadText()
        {
            var zips = await SiteReader.ReadSite(Url("/mods.json"));
            Assert.Equal(new[] { "Map A", "" }, zips.Select(x => x.Desc));
            var ex = await Assert.ThrowsAnyAsync<Exception>(() => SiteReader.ReadSite(Url("/bad.json")));
            // Text that is not JSON must fail with a message starting with this prefix.
            Assert.StartsWith("Problem reading mods website data: ", ex.Message);
        }

        [Fact]
        public async Task ReadSiteAsText_FailureIsNotRetried_NotEvenHttpsOverHttp()
        {
            Assert.Equal("hello", await SiteReader.ReadSiteAsText(Url("/x")));
            // The server speaks only plain HTTP, so the https request fails. ReadSiteAsText must
            // let that HttpRequestException through without falling back to http, and a 404 fails
            // the same way.
            await Assert.ThrowsAsync<HttpRequestException>(() => SiteReader.ReadSiteAsText(Url("/x", "https")));
            await Assert.ThrowsAsync<HttpRequestException>(() => SiteReader.ReadSiteAsText(Url("/missing")));
        }

        [Fact]
        public async Task DownloadFile_WritesWholeFileFromStart_RetriesHttps_ReportsFailure()
        {
            var path = Path.Combine(dir, "mod.zip");
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            {
                // The stream starts with 200000 zero bytes and its position at the end, so the
                // download must write from the start instead of appending. An append would double
                // the length, and a skipped overwrite would fail the content check.
                fs.Write(new byte[200000]);
                await SiteReader.DownloadFile(Url("/mod.zip"), fs, CancellationToken.None, null);
                Assert.Equal(200000, fs.Length);
                // The https URL cannot succeed against this server, so a successful call shows
                // that DownloadFile retried over plain http.
                await SiteReader.DownloadFile(Url("/mod.zip", "https"), fs, CancellationToken.None, null);
                Assert.Equal(200000, fs.Length);
            }
            Assert.Equal(pages["/mod.zip"], File.ReadAllText(path));
            using (var fs = new FileStream(Path.Combine(dir, "none.zip"), FileMode.Create, FileAccess.ReadWrite))
            {
                var ex = await Assert.ThrowsAnyAsync<Exception>(() => SiteReader.DownloadFile(Url("/none.zip"), fs, CancellationToken.None, null));
                // A 404 is reported with this prefix.
                Assert.StartsWith("Problem downloading the mod: ", ex.Message);
            }
        }
    }
}
