/*
 * Fetches the mods listing as JSON over one shared HttpClient, turns it into zip entries keyed by
 * download key, and downloads a chosen zip into a file with progress reports and cancellation.
 * GetZipFiles first builds a table of key records from the keys object. It then resolves each
 * entry under files through its k field into that table, so every files entry depends on the keys
 * section. DownloadFile tries the given URL first. If that fails without cancellation and the URL
 * is https, it repeats the whole copy once over plain http.
 */
using BrutalLegendModManager.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace BrutalLegendModManager
{
    internal static class SiteReader
    {
        internal static SiteZipFileByDownloadKeyList GetZipFiles(JObject siteContents)
        {
            Ensure.ArgNotNull(siteContents, nameof(siteContents));
            // A non-blank error field aborts with its text as the message, before keys or files
            // are read.
            string baseError = siteContents.GetStringIfFound("error");
            if (!string.IsNullOrWhiteSpace(baseError)) { throw new Exception(baseError); }

            // Key names compare ordinally with case, unlike the case-insensitive lists elsewhere,
            // so a k value that differs only in case from a key name is not the same key.
            KeyedList<string, SiteFileKeyJson> keysToZipInfo = new KeyedList<string, SiteFileKeyJson>(
                siteContents.GetJObject("keys").ConvertAllObjects((name, j) => MakeFileKey(name, j)),
                x => x.Key,
                StringComparer.Ordinal,
                DuplicateKeyHandler.Fail);
            // Each property name under files becomes the download key; dir and desc may be empty
            // but not null, while file and k must be non-blank.
            return new SiteZipFileByDownloadKeyList(
                        siteContents.GetJObject("files").ConvertAllObjects((name, j) => new SiteZipFileJson(
                                            downloadKey: name,
                                            dir: j.GetNonNullString("dir"),
                                            zipFilename: j.GetNonBlankString("file"),
                                            desc: j.GetNonNullString("desc"),
                                            info: keysToZipInfo.ByKey(j.GetNonBlankString("k")))));
        }


        /// <summary>
        /// Builds one key record: size and mod are read as 64-bit integers and hash as base64
        /// SHA-1. inner is an object whose property names are paths inside the zip and whose values
        /// are base64 SHA-1 strings.
        /// </summary>
        private static SiteFileKeyJson MakeFileKey(string key, JObject j)
        {
            Ensure.ArgNotBlank(key, nameof(key));
            Ensure.ArgNotNull(j, nameof(j));

            return new SiteFileKeyJson(
                key: key,
                size: j.GetInt64("size"),
                modTime: j.GetInt64("mod"),
                zipHash: SimpleHash.FromBase64Hash(j.GetNonBlankString("hash"), HashAlgorithmName.SHA1),
                innerFiles: new SiteInnerFileList(
                    j.GetJObject("inner")
                        .ConvertAll((n, v) => new SiteInnerFile(n, SimpleHash.FromBase64Hash(v.AsNonBlankString(), HashAlgorithmName.SHA1)))));
        }


        private static readonly HttpClient client = new HttpClient(); // per Microsoft's documentation, reuse this object; don't create a new one each time.

        private static string ReplaceHttpsWithHttpOrNull(string httpsUrl)
        {
            Ensure.ArgNotNull(httpsUrl, nameof(httpsUrl));
            if (!httpsUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) { return null; }
            return "http://" + httpsUrl.Substring("https://".Length);
        }

        /// <summary>
        /// Any failure while fetching or parsing is rewrapped with a fixed prefix, while errors
        /// thrown by GetZipFiles sit outside the try and pass through unwrapped.
        /// </summary>
        internal static async Task<SiteZipFileByDownloadKeyList> ReadSite(string modsInfoUrl)
        {
            Ensure.ArgNotBlank(modsInfoUrl, nameof(modsInfoUrl));
            JObject j;
            try { j = JObject.Parse(await ReadSiteAsText(modsInfoUrl)); }
            catch (Exception ex) { throw new Exception("Problem reading mods website data: " + ex.BestMessage()); }
            return GetZipFiles(j);
        }

        /// <summary>
        /// A non-success status throws from EnsureSuccessStatusCode before the body is read.
        /// </summary>
        internal static async Task<string> ReadSiteAsText(string url)
        {
            Ensure.ArgNotBlank(url, nameof(url));
            // No retry over plain http: the listing carries the hashes that each download is checked against.
            return await (await client.GetAsync(url)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Each attempt writes from the start of destination, and progress counts restart at zero
        /// for the fallback attempt because each StreamCopyAsync call keeps its own total.
        /// </summary>
        internal static async Task DownloadFile(string uri, FileStream destination, CancellationToken cancelToken, IProgress<long> progressBytes)
        {
            Ensure.ArgNotBlank(uri, nameof(uri));
            Ensure.ArgNotNull(destination, nameof(destination));
            try
            {
                // Rewinding makes the copy write from offset zero, whatever position the stream
                // had before.
                destination.Seek(0, SeekOrigin.Begin);
                using (var source = await client.GetStreamAsync(uri))
                {
                    await StreamCopyAsync(source, destination, cancelToken, progressBytes);
                }
            }
            catch (Exception firstEx)
            {
                // A cancelled download rethrows as cancellation instead of being retried or
                // wrapped.
                cancelToken.ThrowIfCancellationRequested();

                // try again? http as a second backup?
                string failoverUrl = ReplaceHttpsWithHttpOrNull(uri);
                // With no https URL there is no fallback, so only the first error is reported.
                if (string.IsNullOrWhiteSpace(failoverUrl)) { throw new Exception("Problem downloading the mod: " + firstEx.BestMessage()); }
                try
                {
                    // Rewinds again so the retry writes over the bytes the failed attempt already
                    // wrote.
                    destination.Seek(0, SeekOrigin.Begin);
                    using (var source = await client.GetStreamAsync(failoverUrl))
                    {
                        await StreamCopyAsync(source, destination, cancelToken, progressBytes);
                    }
                }
                catch (Exception secondEx)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // Both messages are kept so the caller sees why each scheme failed.
                    throw new Exception("Problem downloading the mod. Primary site error: '" + firstEx.BestMessage() + "' Backup site error: '" + secondEx.BestMessage() + "'");
                }
            }
        }

        /// <summary>
        /// Copies in 81920-byte chunks and reports the running total at most about once a second.
        /// For example, a copy that takes three seconds yields about three reports. No further
        /// report is made when the loop ends.
        /// </summary>
        private static async Task StreamCopyAsync(Stream source, Stream destination, CancellationToken cancellationToken, IProgress<long> progressBytes)
        {
            Ensure.ArgNotNull(source, nameof(source));
            Ensure.ArgNotNull(destination, nameof(destination));
            byte[] buffer = new byte[81920];
            long totalRead = 0;
            int lastTicks = Environment.TickCount;
            int currentRead;
            while ((currentRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                totalRead += currentRead;
                await destination.WriteAsync(buffer, 0, currentRead, cancellationToken).ConfigureAwait(false);
                if (progressBytes != null)
                {
                    // Elapsed time is taken in milliseconds from Environment.TickCount; a gap
                    // above 1000 triggers a report and moves the mark forward.
                    if (Math.Abs(Environment.TickCount - lastTicks) > 1000)
                    {
                        progressBytes.Report(totalRead);
                        lastTicks = Environment.TickCount;
                    }
                }
            }
        }
    }
}
