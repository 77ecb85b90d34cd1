using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    /// <summary>
    /// A file of the packs folder as listed, without its contents read.
    /// </summary>
    class FileBasicInfo
    {
        internal FileInfo Info { get; }
        internal string FullName => this.Info.FullName;

        internal FileBasicInfo(FileInfo info)
        {
            this.Info = Ensure.ArgNotNull(info, nameof(info));
        }
    }

    class FileBasicInfoList : KeyedList<string, FileBasicInfo>
    {
        /// <summary>
        /// A SHA1 over each file's name, size and last-write time, in name order: it changes when
        /// the folder's listing changes, without reading any file.
        /// </summary>
        internal SimpleHash ListHash { get; }

        internal FileBasicInfoList(IEnumerable<FileInfo> files)
            : base(Ensure.ArgNotNull(files, nameof(files)).OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).Select(x => new FileBasicInfo(x)),
                  x => x.Info.Name, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail)
        {
            var lines = this.Select(x => string.Join("*", x.Info.Name, x.Info.Length.ToString(CultureInfo.InvariantCulture), x.Info.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)));
            this.ListHash = SimpleHash.ComputeFromText(string.Join("?", lines), HashAlgorithmName.SHA1);
        }
    }
}
