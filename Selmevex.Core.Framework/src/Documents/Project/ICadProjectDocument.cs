/*
 * Runs post-serialization work for a project, given its CAD and script documents.
 */
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Framework.Documents.Project
{
    public interface ICadProjectDocument
    {
        void PostSerialize(ICadDocument cadDocument, ICadScriptDocument scriptDocument);
    }
}
