/*
 * Provides null-or-blank checks as extension methods, plus the shapes of the JSON package list: a
 * root object holding package entries, each describing one downloadable file with its version,
 * type and size.
 */
using System;
using System.Collections.Generic;

namespace LUpdateClass
{
    static class ExtensionUtils
    {
        /// <summary>
        /// Returns false for null, empty or whitespace-only text; a string argument binds to this
        /// overload rather than the object one.
        /// </summary>
        public static bool isAssigned(this string tmp)
        {
            if (tmp == null || tmp == String.Empty || tmp.Trim().Length == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Treats database null the same as null.
        /// </summary>
        public static bool isAssigned(this object tmp)
        {
            if (tmp == null || tmp is DBNull)
                return false;
            else
                return true;
        }
    }

    public class PackageFile
    {
        private string[] FileTypesStr = { "Set", "Patch", "Set+Patch" };
        private FileTypes _FileType = FileTypes.ftSet;

        public string FilePath { get; set; }
        public float FileSizeKB { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string FileVersion { get; set; }
        public Version VersionInfo;
        public string FileTypeStr { get; set; }
        /// <summary>
        /// The setter indexes FileTypesStr by the enum's ordinal, so that array must keep the order
        /// of FileTypes (Set, Patch, Set+Patch).
        /// </summary>
        public FileTypes FileType { get { return _FileType; } set { _FileType = value; FileTypeStr = FileTypesStr[(int)value]; } }
        public List<string> Files;
        public string DocumentURL;
        public string DocumentURLMessage { get; set; }
        public bool Selected { get; set; }
        public bool Disabled = false;
    }

    class JSONFileStructure
    {
        public string FileRootPath { get; set; }
        public List<PackageFile> Files { get; set; }
    }
}
