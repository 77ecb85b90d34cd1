/*
 * Holds a fixed table of known files and a list type for any chosen subset of such entries. Each
 * entry is a bare filename, a byte size and a SHA-1 digest decoded from base64 text. Both list
 * types key entries by FilenameOnly, compared ordinally and ignoring letter case, and pass
 * DuplicateKeyHandler.Fail for repeated keys. The full table is built once, when the static
 * Instance property is initialized with its type, and every caller then shares that single
 * instance.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;


namespace BrutalLegendModManager
{
    /// <summary>
    /// Lookup of the fixed file table by bare filename; the private constructor leaves Instance as
    /// the only way to reach it.
    /// </summary>
    internal class AllKnownFilesList : KeyedList<string, SiteKnownFile>
    {
        /// <summary>
        /// Each entry pairs a filename with its expected size in bytes and its SHA-1 digest, given
        /// as base64 text and turned into a SimpleHash. Names such as dlc1_stuff.txt and
        /// DLC1_Stuff.~h are distinct keys even ignoring case, because their extensions differ.
        /// out.txt and dlc1_stuff.txt carry the same size and digest but are still separate keys,
        /// since only the name is keyed. A new entry whose name matches an existing one ignoring
        /// case falls under DuplicateKeyHandler.Fail while this table is being built.
        /// </summary>
        internal static AllKnownFilesList Instance { get; } = new AllKnownFilesList(new[]
        {
            new SiteKnownFile("00Startup.txt", 1752, SimpleHash.FromBase64Hash("5DLOFzpBJqtQ7jz98jXq5aDpCKk=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("00Startup.~h", 2684, SimpleHash.FromBase64Hash("lKvVAomTGIEZ45JYDtrwgpx92a4=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("00Startup.~p", 1703936, SimpleHash.FromBase64Hash("tNTatVA7QXeily4JhOXs7Ie0mM8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("alldlc1.proto.PrototypeResource.2.deflated", 3739, SimpleHash.FromBase64Hash("Sy7K1YuXFbiGAXcx8SAxnB3JBU8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("alldlc1.proto.PrototypeResource.data", 16185, SimpleHash.FromBase64Hash("0+DPAytcD3uCd6Bl88HeGFUoQSY=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("dlc1_stuff.txt", 1317765, SimpleHash.FromBase64Hash("EZKhkQ93U28rhidPIzc73OKC6Rc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("DLC1_Stuff.~h", 540744, SimpleHash.FromBase64Hash("vsQEA9M68A2n2ibalX7sJ7rKEOc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("DLC1_Stuff.~p", 149356544, SimpleHash.FromBase64Hash("5yRBEUhhscqRp/JaLUhVi44x9EM=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("DLC2_Stuff.~h", 2302, SimpleHash.FromBase64Hash("O1SsTkidZeyywwyFy8kHO3rBuic=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("DLC2_Stuff.~p", 65536, SimpleHash.FromBase64Hash("FG5ACfxsF1hPWCiFFDdgLsHDGjg=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_deDE.~h", 5078, SimpleHash.FromBase64Hash("iqrBw7pXoREQyWqr3olBshgrVVU=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_deDE.~p", 6553600, SimpleHash.FromBase64Hash("1UaHLqoqNk+o0An+bHCdAr9bKx8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("loc_enus.txt", 4140, SimpleHash.FromBase64Hash("5kbLum/6/NjUce8KRU+5i9asgsI=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_enUS.~h", 4522, SimpleHash.FromBase64Hash("G2pLtk4Pyl0+kZ650hKkpPyNRn8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_enUS.~p", 5898240, SimpleHash.FromBase64Hash("ZZZQtYur5s7+z/CiD++xiPH5QuI=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_esES.~h", 5078, SimpleHash.FromBase64Hash("OIZtEe8lLUt3ZRAsc9WDuuA+pr8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_esES.~p", 6553600, SimpleHash.FromBase64Hash("LqvS82wWcPzu6zkBEHyXJyUHGGE=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_frFR.~h", 5078, SimpleHash.FromBase64Hash("q8mmoJGg+WJQ22HjgEQIyHMZOas=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_frFR.~p", 6553600, SimpleHash.FromBase64Hash("QEH7DeVEgB79YVzrMdq7Im1rn84=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_itIT.~h", 5078, SimpleHash.FromBase64Hash("JcJlZzsUXpJKFspbgmv6Fi69Z8A=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Loc_itIT.~p", 6553600, SimpleHash.FromBase64Hash("6G5vjmgfzueVMFP/nZkSb35UclE=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("man_audio.txt", 11168, SimpleHash.FromBase64Hash("MsPnG3tkKiQleqQVSAuPWKFRWhc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Audio.~h", 8402, SimpleHash.FromBase64Hash("WoYDt4Ol6ICxx3AMvvlTpQN2zkY=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Audio.~p", 2883584, SimpleHash.FromBase64Hash("XrGBY4nnQ9vug5FzEIxTp1mYXwQ=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("man_gfx.txt", 137391, SimpleHash.FromBase64Hash("FJJG/yE87HyiSqAYs50EOuKkRgU=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Gfx.~h", 126634, SimpleHash.FromBase64Hash("v+OFzHLSaGT1JCnxUUkuuLCZFUE=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Gfx.~p", 78643200, SimpleHash.FromBase64Hash("iO5ukQyh4ymynnMIRIJ0gXDoT9c=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("man_script.txt", 28647, SimpleHash.FromBase64Hash("clsCJVD4rNSmwkFCL+V0ArwByTM=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Script.~h", 18628, SimpleHash.FromBase64Hash("iIN+T+7nvkWqjZHlCTMm+SmCWRo=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Script.~p", 851968, SimpleHash.FromBase64Hash("l6cufM/8yAw3Y3o5GHwNs56J8jQ=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("man_trivial.txt", 1103502, SimpleHash.FromBase64Hash("N+0XMtvEBuyAIkRqZN9y8ZSiTqc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Trivial.~h", 716990, SimpleHash.FromBase64Hash("5+uksm6gd9kSn5FbSxOB/EjaxNA=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("Man_Trivial.~p", 13631488, SimpleHash.FromBase64Hash("0HP0ycgj8DX/EObGpqA2s0dlzCQ=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("out.txt", 1317765, SimpleHash.FromBase64Hash("EZKhkQ93U28rhidPIzc73OKC6Rc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("rgb_ctsn.txt", 1859652, SimpleHash.FromBase64Hash("pWPRn6XQpjaDlTAVh/qi2pXs6Z4=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Ctsn.~h", 1488486, SimpleHash.FromBase64Hash("cIAu/DbXoNLxGxRq+diE1uKSWn8=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Ctsn.~p", 79101952, SimpleHash.FromBase64Hash("lsupEiep02TLY0CpFWE+8ERZ7/c=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Faction.~h", 366870, SimpleHash.FromBase64Hash("DhJycKyZOcnY3J8/CddGf8q4ov4=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Faction.~p", 23592960, SimpleHash.FromBase64Hash("UQiqLfpKcOkz8f13AlXXn2iWSWs=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Mission.~h", 49602, SimpleHash.FromBase64Hash("AK7oXcvvI2HurZZy6CJVNXVwjzQ=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_Mission.~p", 4980736, SimpleHash.FromBase64Hash("0xRGXF6ZtQrkDE6iZxrUk/hiQtA=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_World.~h", 443092, SimpleHash.FromBase64Hash("LpK7YvPWyRJC6OrSRGhbTT9oKrk=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgB_World.~p", 133300224, SimpleHash.FromBase64Hash("Re1EVlLW6Q7bDHA8gQjkpCH9WX4=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("rgs_ctsn.txt", 90838, SimpleHash.FromBase64Hash("1yEMT2m30uu/OKV6ZWm3ptVZvx4=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Ctsn.~h", 71972, SimpleHash.FromBase64Hash("mf3Y8fNXSeB3yyjV2X82zaTqEUI=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Ctsn.~p", 89718784, SimpleHash.FromBase64Hash("67w/YU4+jjKmqU7fa0m89pcjWgc=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Faction.~h", 351588, SimpleHash.FromBase64Hash("SzjzrZZS5g5SMXCw6Ep+UNlkuRU=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Faction.~p", 270663680, SimpleHash.FromBase64Hash("ME/7BTtgAPea6OdCel3cwh1Fdpw=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Mission.~h", 6312, SimpleHash.FromBase64Hash("4fhcggThd9nsCnJmUmJnEoKD0G0=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_Mission.~p", 4718592, SimpleHash.FromBase64Hash("4tp46/iQLcHlSc80c0Q6MD+DYRk=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_World.~h", 498172, SimpleHash.FromBase64Hash("C0IlMvUgh+XcIsbEZlBMGBNsz1M=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_World.~p", 408944640, SimpleHash.FromBase64Hash("rdsQSXEu2m3/RBYzzTxG2nGN2bM=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_World2.~h", 176734, SimpleHash.FromBase64Hash("HJNqFFC5C+vDuONpNSKALIO3o4w=", HashAlgorithmName.SHA1)),
            new SiteKnownFile("RgS_World2.~p", 173408256, SimpleHash.FromBase64Hash("nZwFvW2LNnESyqPWoXSzv01wO6s=", HashAlgorithmName.SHA1)),
        });


        /// <summary>
        /// Keys each entry by FilenameOnly with OrdinalIgnoreCase, so a lookup for LOC_ENUS.~H
        /// finds the entry whose FilenameOnly is Loc_enUS.~h.
        /// </summary>
        private AllKnownFilesList(IEnumerable<SiteKnownFile> collection) : base(collection, x => x.FilenameOnly, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail) { }
    }


    /// <summary>
    /// Same keying rules as the full table, but built from a caller-supplied sequence, so it can
    /// hold a subset of known files.
    /// </summary>
    internal class MatchingKnownFileList : KeyedList<string, SiteKnownFile>
    {
        /// <summary>
        /// A subset taken from AllKnownFilesList.Instance cannot hit the duplicate rule, because
        /// its keys are already unique ignoring case.
        /// </summary>
        internal MatchingKnownFileList(IEnumerable<SiteKnownFile> collection) : base(collection, x => x.FilenameOnly, StringComparer.OrdinalIgnoreCase, DuplicateKeyHandler.Fail) { }
    }
}
