/*
 * Saves the recipe to the given path. It throws when the path is null or empty, or when
 * SaveRecipeFile reports failure. The cast requires the recipe to be a CadScriptDocument; any
 * other implementation throws InvalidCastException.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace UpdateRecipe
{
    static partial class Program
    {
        /// <summary>
        /// Writes the updated recipe to the .cax file given with -caxfile.
        /// </summary>
        private static void OutputRecipe(ICadScriptDocument recipe, string caxFile)
        {
            if (string.IsNullOrEmpty(caxFile))
            {
                throw new Exception("No output recipe file was given; specify it with -caxfile.");
            }

            if (!((CadScriptDocument)recipe).SaveRecipeFile(caxFile, new ProgressTracker()))
            {
                throw new Exception("Unable to write the recipe file '" + caxFile + "'.");
            }
        }
    }
}
