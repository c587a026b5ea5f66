using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.FormatUtility
{
    /// <summary>
    /// Helpers the NX, JT and Creo formats share.
    /// </summary>
    public static class FormatHelpers
    {
        /// <summary>
        /// The read bits of the NX format.
        /// </summary>
        private const int NXReadBits = 56;

        /// <summary>
        /// The folder of the NX translator program (CoreNXOpenTranslator.exe), NXTranslator beside
        /// the program's Formats folder, ending in a separator.
        /// </summary>
        public static string nxTranslatorExeLocation => CoreFileUtility.GetRootPath() + "NXTranslator" + Path.DirectorySeparatorChar;

        public static bool IsNXReadLicensed()
        {
            return CoreLicenseManager.AreBitsEnabled(NXReadBits);
        }

        /// <summary>
        /// The CAD id of a persistent id: the third of "featureId,pmiCadType,cadId,gdtFeatId", or
        /// the whole when it is one number ("379").
        /// </summary>
        public static int GetCadIdFromPersistentId(string persistentId)
        {
            string[] fields = persistentId.Split(',');
            return int.Parse(fields.Length == 1 ? fields[0] : fields[2], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creo keeps each save as name.prt.N: for a file of one of the extensions (".prt*"), the
        /// one of its folder with the highest N, or the file itself when there is none.
        /// </summary>
        public static string GetLatestProEVersion(string fileName, string[] extensions)
        {
            string baseName = Regex.Replace(Path.GetFileName(fileName), @"\.\d+$", "");
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!extensions.Any(extension => CoreFileUtility.FileNameMatchesWildcardPattern(baseName, extension)) || !Directory.Exists(folder))
            {
                return fileName;
            }

            return Directory.GetFiles(folder, baseName + ".*")
                .Where(path => Regex.IsMatch(Path.GetFileName(path).Substring(baseName.Length), @"^\.\d+$"))
                .OrderByDescending(path => long.Parse(Path.GetExtension(path).Substring(1), CultureInfo.InvariantCulture))
                .FirstOrDefault() ?? fileName;
        }
    }
}
