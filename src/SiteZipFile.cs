/*
 * Holds one downloadable zip as listed under files, with its folder, name, description and linked
 * key record, and builds its download URL. The list type keys these entries by download key,
 * ignoring case.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrutalLegendModManager
{
    internal class SiteZipFileJson
    {
        internal string DownloadKey { get; }
        internal string Dir { get; }
        internal string ZipFilename { get; }
        internal string Desc { get; }
        internal SiteFileKeyJson Info { get; }

        internal SiteZipFileJson(string downloadKey, string dir, string zipFilename, string desc, SiteFileKeyJson info)
        {
            DownloadKey = Ensure.ArgNotNull(downloadKey, nameof(downloadKey));
            Dir = Ensure.ArgNotNull(dir, nameof(dir));
            ZipFilename = Ensure.ArgNotBlank(zipFilename, nameof(zipFilename));
            Desc = Ensure.ArgNotNull(desc, nameof(desc));
            Info = Ensure.ArgNotNull(info, nameof(info));
        }

        internal string MakeUri(string baseModsSite)
        {
            Ensure.ArgNotBlank(baseModsSite, nameof(baseModsSite));

            string[] pathComponents = Dir.Split('/').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            string path = string.Join(string.Empty, pathComponents.Select(x => "/" + Uri.EscapeDataString(x)));
            return baseModsSite + path + @"/" + Uri.EscapeDataString(ZipFilename);
        }

        public override string ToString() => DownloadKey;
    }


    internal class SiteZipFileByDownloadKeyList : KeyedList<string, SiteZipFileJson>
    {
        internal SiteZipFileByDownloadKeyList(IEnumerable<SiteZipFileJson> collection) : base(collection, x => x.DownloadKey, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail) { }
    }
}
