// Stand-in for the scene-graph renderer's bridge to the 3D view's page (namespace
// SceneGraphRenderer), which is not here: the object page script calls back, the reader of the
// number arrays it sends, the trace, and the data it hands over.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.Math;

namespace SceneGraphRenderer
{
    /// <summary>
    /// The object the page knows as "renderView". Page script raises these requests; no page runs
    /// here, so none is raised.
    /// </summary>
    public class RenderViewCallback
    {
        public RenderViewCallback(object renderView) { }

        public event EventHandler<ContextMenuLocation> ShowContextMenuRequest;
        public event EventHandler<RichTextStyleEditorLocation> ShowRichTextStyleEditorRequest;
        public event EventHandler<EventArgs> HideRichTextStyleEditorRequest;
        public event EventHandler<TextBoxStyleEditorLocation> ShowTextBoxStyleEditorRequest;
        public event EventHandler<EventArgs> HideTextBoxStyleEditorRequest;
        public event EventHandler<HandlePickData> HandlePickRequest;
        public event EventHandler<string> HandleFirePropertyChangedRequest;
        public event EventHandler<int> HandleInitAnnotation3dEditDataRequest;
        public event EventHandler<double[]> HandleBuildAnnotation3dRequest;
        public event EventHandler<double[]> HandleAddAnnotation3dRequest;
        public event EventHandler<double[]> HandlePlaceOverlayTextBoxRequest;
        public event EventHandler<double[]> HandleBuildOverlayTextBoxRequest;
        public event EventHandler<PlaceCharmData> HandlePlaceCharm;
        public event EventHandler<EventArgs> HandleFileDropRequest;
        public event EventHandler<EventArgs> HandleFireAddedOverlayTextBox;
    }

    /// <summary>
    /// Reads the values page script packs into one number array, in order: an integer, a float or
    /// a flag (non-zero is true) takes one number, a vector one per coordinate, and a string its
    /// length followed by its UTF-16 code units.
    /// </summary>
    public class JsNumberArrayReader
    {
        private readonly double[] data;
        private int position;

        public JsNumberArrayReader(double[] data)
        {
            this.data = data;
        }

        public Vector3d ReadVector3d()
        {
            return new Vector3d(Next(), Next(), Next());
        }

        public Annotation3dLayoutData ReadAnnotation3dLayoutData()
        {
            return new Annotation3dLayoutData
            {
                occurrenceId = (int)Next(),
                planeNormal = ReadVector3d(),
                upDirection = ReadVector3d(),
                leaderLineEndLocation = ReadVector3d(),
                boxBounds = ReadVector2d(),
                lastManualResizeWidth = (float)Next(),
                textLocation = ReadVector3d(),
                forceBoxSize = Next() != 0
            };
        }

        public OverlayTextBoxData ReadOverlayTextBoxData()
        {
            return new OverlayTextBoxData
            {
                occurrenceId = (int)Next(),
                textBoxBoxType = ReadString(),
                textBoxLeaderLineType = ReadString(),
                textBoxBorderWidth = ReadString(),
                textBoxBorderColor = ReadString(),
                textBoxBackgroundColor = ReadString(),
                hasLeaderLine3dAnchorPoint = Next() != 0,
                leaderLine3dAnchorPoint = ReadVector3d(),
                end = ReadVector2d(),
                width = (float)Next(),
                richText = ReadString()
            };
        }

        private Vector2d ReadVector2d()
        {
            return new Vector2d(Next(), Next());
        }

        private string ReadString()
        {
            var characters = new char[(int)Next()];
            for (int i = 0; i < characters.Length; i++)
                characters[i] = (char)Next();
            return new string(characters);
        }

        private double Next()
        {
            return data[position++];
        }
    }

    public static class RenderTrace
    {
        public static void Write(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }

    /// <summary>A click in the view: what it hit, and with which mouse button.</summary>
    public class HandlePickData
    {
        public RenderPickToolOutputArgs[] outputArgs;
        public MouseButtons mouseButtons;
    }

    /// <summary>An arrow charm placed from one point of the model to another.</summary>
    public class PlaceCharmData
    {
        public double[] from;
        public double[] to;
    }

    /// <summary>Where the page asks for the context menu, in page pixels.</summary>
    public class ContextMenuLocation
    {
        public int x;
        public int y;
    }

    public class RichTextStyleEditorLocation
    {
        public int x;
        public int y;
        public double devicePixelRatio;
    }

    public class TextBoxStyleEditorLocation
    {
        public int x;
        public int y;
        public double devicePixelRatio;
    }
}
