using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Documents;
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

        /// <summary>
        /// A STEP read makes a new assembly for each placement of a sub-assembly. Of the action's
        /// assemblies (the root aside), those with the same name and the same instances (the same
        /// components at the same placements) become one: the instances of each copy are pointed
        /// at the first, and the copy and its own instances are removed. Copies inside copies are
        /// joined first, so that their parents then match too.
        /// </summary>
        public static void CorrectInstancingOfAssemblies(ICadDocument document, int actionId)
        {
            ICadProduct product = document.GetProduct();
            bool joined;
            do
            {
                joined = false;
                var firstBySignature = new Dictionary<string, ICadAssembly>();
                foreach (ICadAssembly assembly in product.Assemblies.Where(a => a.ActionId == actionId && a != product.RootAssembly).ToList())
                {
                    string signature = assembly.Name + "|" + string.Join(";", assembly.Instances.Select(i => i.ReferencedEntity?.Id + "@" + i.Transform));
                    if (!firstBySignature.TryGetValue(signature, out ICadAssembly first))
                    {
                        firstBySignature.Add(signature, assembly);
                        continue;
                    }

                    foreach (ICadInstance instance in product.Instances.Where(i => i.ReferencedEntity == assembly).ToList())
                        instance.ReferencedEntity = first;
                    foreach (ICadInstance child in assembly.Instances.ToList())
                        product.RemoveInstance(child);
                    product.RemoveAssembly(assembly);
                    joined = true;
                }
            }
            while (joined);

            product.RebuildOccurrenceTree();
        }
    }
}
