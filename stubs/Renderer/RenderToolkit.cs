// Stand-in for the renderer component (Selmevex.Core.Component.Render.Implementation), which is
// not here: its render toolkit, which hands the CAD document to the render target. It starts
// with a render target of its own without a display (off screen) until a 3D view gives it the
// one it draws in; the scene is built again whenever the document or the target changes.
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Toolkits;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    public class RenderToolkit : IRenderToolkit
    {
        private IDocument document;
        private IRenderer renderTarget = new RenderTargetFactory().ExecuteTool();

        /// <summary>
        /// Kept only: this stand-in takes no document change notifications to suppress.
        /// </summary>
        public bool IgnoreDocumentUpdateNotifications { get; set; }

        /// <summary>
        /// False when the document is no CAD document, which the target can't show.
        /// </summary>
        public bool SetDocument(IDocument inDocument)
        {
            SetDocument(inDocument, false);
            return inDocument == null || inDocument is ICadDocument;
        }

        public void SetDocument(IDocument inDocument, bool inSharedScene)
        {
            document = inDocument;
            BuildScene();
        }

        public ICadDocument GetDocument() => document as ICadDocument;

        public IRenderer RenderTarget
        {
            get => renderTarget;
            set
            {
                renderTarget = value;
                BuildScene();
            }
        }

        private void BuildScene()
        {
            if (renderTarget == null)
                return;
            if (document is ICadDocument cadDocument)
                renderTarget.BuildScene(cadDocument);
            else
                renderTarget.ClearScene();
        }
    }
}
