/*
 * Loads the device catalog once, on first use of the type, from Definitions.xml inside the newest
 * matching zip under the common program files folder. The parsed document is then shared by every
 * recognition call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;

namespace DaldeNor
{
    static class DefinitionsFile
    {
        public static Assembly Assembly { get; }

        public static ResourceManager ResourceManager { get; }

        private static readonly string _sourcePath;
        public static XDocument Definitions { get; }

        static DefinitionsFile()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "IXDEFEN", "Device Definitions");
            // Names sort as plain strings, so IxdefenDeviceDefinitions-0002.zip is picked over
            // -0001.zip; with no matching file, source is null.
            var source = Directory.GetFiles(path, "IxdefenDeviceDefinitions-*.zip")
                                  .OrderByDescending(f => f)
                                  .FirstOrDefault();
            using (var zipArchive = ZipFile.OpenRead(source))
            using (var definitionsStream = zipArchive.GetEntry("Definitions.xml").Open())
            {
                _sourcePath = source;
                Definitions = XDocument.Load(definitionsStream);
            }
        }
    }
}
