using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Adds the watermarks of each action to the pages of its PDF document that the watermark's
    /// page range names. Each watermark on a page is a content stream of its own, drawn over the
    /// page (z-order top) or under it, and marked with the names of the page resources it added,
    /// so that DeleteWatermarkCmd takes away exactly what was added here.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.AddWatermarkCmd)]
    public class AddWatermarkCmd : PdfDocumentCmd
    {
        /// <summary>
        /// Key of the mark on a watermark's content stream: a dictionary of the resource names,
        /// by resource kind, that the watermark added to the page.
        /// </summary>
        public const string WatermarkMarkKey = "/SelmevexWatermark";

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        public AddWatermarkCmd()
            : base(CadCommandNames.AddWatermarkCmd, name => new AddWatermarkCmdArgs(name), args => ((IAddWatermarkCmdArgs)args).DocumentFilename)
        {
        }

        protected override void Execute(ICommandArgs args, string documentFilename)
        {
            DejaVuFontResolver.Register();
            using (PdfDocument document = OpenPdf(documentFilename, PdfDocumentOpenMode.Modify))
            {
                foreach (PdfWatermarkInformation watermark in ((IAddWatermarkCmdArgs)args).PdfWatermarks ?? new PdfWatermarkInformation[0])
                {
                    PdfAddWatermarkParams placement = watermark.Params ?? new PdfAddWatermarkParams();
                    XImage file = watermark is PdfFileWatermarkInformation fileWatermark ? OpenWatermarkFile(fileWatermark.FileParams) : null;
                    using (file)
                    {
                        foreach (PdfPage page in SelectPages(document, placement.targetRange ?? new PdfPageRange()))
                            AddToPage(page, placement, file, (watermark as PdfTextWatermarkInformation)?.TextParams);
                    }
                }

                document.Save(documentFilename);
            }
        }

        /// <summary>
        /// The page of a PDF file (1-based page number), or else the image, that the watermark
        /// shows.
        /// </summary>
        private static XImage OpenWatermarkFile(PdfWatermarkFileParams fileParams)
        {
            if (PdfReader.TestPdfFile(fileParams.filePath) == 0)
                return XImage.FromFile(fileParams.filePath);
            XPdfForm form = XPdfForm.FromFile(fileParams.filePath);
            form.PageNumber = fileParams.pageNumber;
            return form;
        }

        /// <summary>
        /// The pages from the start to the end page (0-based, both included) of the range; odd
        /// and even pages are counted from 1, as a reader numbers them.
        /// </summary>
        private static IEnumerable<PdfPage> SelectPages(PdfDocument document, PdfPageRange range)
        {
            int last = Math.Min(range.endPage ?? int.MaxValue, document.PageCount - 1);
            for (int index = Math.Max(range.startPage ?? 0, 0); index <= last; index++)
            {
                bool oddPage = index % 2 == 0;
                if ((range.pageSpec == PdfPageSpec.kPDOddPagesOnly && !oddPage) || (range.pageSpec == PdfPageSpec.kPDEvenPagesOnly && oddPage))
                    continue;
                yield return document.Pages[index];
            }
        }

        private static void AddToPage(PdfPage page, PdfAddWatermarkParams placement, XImage file, PdfWatermarkTextParams text)
        {
            Dictionary<string, string[]> resourcesBefore = ResourceNames(page);
            using (XGraphics graphics = XGraphics.FromPdfPage(page, placement.zOrderTop ? XGraphicsPdfPageOptions.Append : XGraphicsPdfPageOptions.Prepend))
            {
                if (file != null)
                {
                    PlaceOnPage(graphics, placement, file.PointWidth, file.PointHeight);
                    graphics.DrawImage(file, -file.PointWidth / 2, -file.PointHeight / 2, file.PointWidth, file.PointHeight);
                }
                else
                {
                    DrawText(graphics, placement, text);
                }
            }

            var contents = page.Contents.Elements;
            var content = (PdfContent)((PdfReference)contents[placement.zOrderTop ? contents.Count - 1 : 0]).Value;
            if (file != null && placement.opacity < 1)
                SetOpacity(page, content, AddedResources(page, resourcesBefore), placement.opacity);

            var mark = new PdfDictionary(page.Owner);
            foreach (var kind in AddedResources(page, resourcesBefore))
                mark.Elements[kind.Key] = new PdfArray(page.Owner, kind.Value.Select(name => (PdfItem)new PdfName(name)).ToArray());
            content.Elements[WatermarkMarkKey] = mark;
        }

        /// <summary>
        /// Text takes its opacity from its colour. What XGraphics draws from a file is drawn
        /// opaque, so a graphics state of the opacity goes before each of the watermark's
        /// images and forms, and a form becomes a transparency group for it to apply to the
        /// form as a whole.
        /// </summary>
        private static void SetOpacity(PdfPage page, PdfContent content, Dictionary<string, string[]> added, float opacity)
        {
            var state = new PdfExtGState(page.Owner) { StrokeAlpha = opacity, NonStrokeAlpha = opacity };
            page.Owner.Internals.AddObject(state);
            string stateName = page.Resources.AddExtGState(state);
            string drawn = Latin1.GetString(content.Stream.Value);
            foreach (string name in added.TryGetValue(PdfResources.Keys.XObject, out string[] names) ? names : new string[0])
            {
                PdfDictionary xObject = page.Resources.Elements.GetDictionary(PdfResources.Keys.XObject).Elements.GetDictionary(name);
                if (xObject.Elements.GetName("/Subtype") == "/Form")
                {
                    var group = new PdfDictionary(page.Owner);
                    group.Elements.SetName("/S", "/Transparency");
                    xObject.Elements["/Group"] = group;
                }

                drawn = drawn.Replace(name + " Do", stateName + " gs " + name + " Do");
            }

            content.Stream.Value = Latin1.GetBytes(drawn);
        }

        /// <summary>
        /// The names, by resource kind, that the page's resources have now and did not have.
        /// </summary>
        private static Dictionary<string, string[]> AddedResources(PdfPage page, Dictionary<string, string[]> before)
        {
            return ResourceNames(page)
                .Select(kind => new { kind.Key, added = kind.Value.Except(before.TryGetValue(kind.Key, out string[] names) ? names : new string[0]).ToArray() })
                .Where(kind => kind.added.Length > 0)
                .ToDictionary(kind => kind.Key, kind => kind.added);
        }

        /// <summary>
        /// The names of the page's resources, by resource kind (/Font, /XObject, /ExtGState...).
        /// </summary>
        private static Dictionary<string, string[]> ResourceNames(PdfPage page)
        {
            return page.Resources.Elements.Keys
                .Select(kind => new { kind, names = page.Resources.Elements.GetDictionary(kind) })
                .Where(k => k.names != null)
                .ToDictionary(k => k.kind, k => k.names.Elements.Keys.ToArray());
        }

        /// <summary>
        /// Draws the lines of the text, each aligned in the watermark as the text alignment says,
        /// in the font, size and colour asked for, with the opacity of the placement.
        /// </summary>
        private static void DrawText(XGraphics graphics, PdfAddWatermarkParams placement, PdfWatermarkTextParams text)
        {
            var font = new XFont(text.fontName, text.fontSize);
            string[] lines = (text.srcText ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            double lineHeight = font.GetHeight();
            double[] lineWidths = lines.Select(line => graphics.MeasureString(line, font).Width).ToArray();
            double width = lineWidths.Max();
            double height = lineHeight * lines.Length;
            PlaceOnPage(graphics, placement, width, height);

            int alpha = (int)Math.Round(text.color.A * Math.Max(0, Math.Min(1, placement.opacity)));
            var brush = new XSolidBrush(XColor.FromArgb(alpha, text.color.R, text.color.G, text.color.B));
            for (int line = 0; line < lines.Length; line++)
            {
                double x = text.textAlign == PdfHorizAlign.kPDHorizLeft ? -width / 2
                    : text.textAlign == PdfHorizAlign.kPDHorizRight ? width / 2 - lineWidths[line]
                    : -lineWidths[line] / 2;
                graphics.DrawString(lines[line], font, brush, x, -height / 2 + line * lineHeight, XStringFormats.TopLeft);
            }
        }

        /// <summary>
        /// Moves the drawing origin to the centre of the watermark of the given size on the page,
        /// rotated clockwise and scaled as the placement says. The watermark is aligned to a side
        /// or the middle of the page, then moved by the distances in points (fractions of the
        /// page's width and height with percentage values): inwards from a side, right and up
        /// from the middle.
        /// </summary>
        private static void PlaceOnPage(XGraphics graphics, PdfAddWatermarkParams placement, double width, double height)
        {
            double pageWidth = graphics.PageSize.Width;
            double pageHeight = graphics.PageSize.Height;
            double horizontal = placement.percentageVals ? placement.horizValue * pageWidth : placement.horizValue;
            double vertical = placement.percentageVals ? placement.vertValue * pageHeight : placement.vertValue;
            double scaledWidth = width * placement.scale;
            double scaledHeight = height * placement.scale;

            double left = placement.horizAlign == PdfHorizAlign.kPDHorizLeft ? horizontal
                : placement.horizAlign == PdfHorizAlign.kPDHorizRight ? pageWidth - scaledWidth - horizontal
                : (pageWidth - scaledWidth) / 2 + horizontal;
            double top = placement.vertAlign == PdfVertAlign.kPDVertTop ? vertical
                : placement.vertAlign == PdfVertAlign.kPDVertBottom ? pageHeight - scaledHeight - vertical
                : (pageHeight - scaledHeight) / 2 - vertical;

            graphics.TranslateTransform(left + scaledWidth / 2, top + scaledHeight / 2);
            graphics.RotateTransform(placement.rotation);
            graphics.ScaleTransform(placement.scale);
        }
    }

    /// <summary>
    /// Removes from each page of the PDF document of each action the watermarks that
    /// AddWatermarkCmd added, with the page resources they added, and leaves all else as it is.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.DeleteWatermarkCmd)]
    public class DeleteWatermarkCmd : PdfDocumentCmd
    {
        public DeleteWatermarkCmd()
            : base(CadCommandNames.DeleteWatermarkCmd, name => new DeleteWatermarkCmdArgs(name), args => ((IDeleteWatermarkCmdArgs)args).DocumentFilename)
        {
        }

        protected override void Execute(ICommandArgs args, string documentFilename)
        {
            using (PdfDocument document = OpenPdf(documentFilename, PdfDocumentOpenMode.Modify))
            {
                int removed = 0;
                foreach (PdfPage page in document.Pages)
                {
                    var contents = page.Contents.Elements;
                    for (int index = contents.Count - 1; index >= 0; index--)
                    {
                        PdfDictionary mark = ((contents[index] as PdfReference)?.Value as PdfDictionary)?.Elements.GetDictionary(AddWatermarkCmd.WatermarkMarkKey);
                        if (mark == null)
                            continue;
                        foreach (string kind in mark.Elements.Keys)
                        {
                            PdfDictionary resources = page.Resources.Elements.GetDictionary(kind);
                            foreach (PdfName name in mark.Elements.GetArray(kind).Elements.OfType<PdfName>())
                                resources?.Elements.Remove(name.Value);
                            if (resources?.Elements.Count == 0)
                                page.Resources.Elements.Remove(kind);
                        }

                        contents.RemoveAt(index);
                        removed++;
                    }
                }

                if (removed > 0)
                    document.Save(documentFilename);
            }
        }
    }
}
