// Stand-in for Creo Parametric and the toolkit application the Creo format (011) starts,
// CoreProToolkit11Translator.exe; neither can be had. Like the real one it is started with
//   -logpipe NAME -i MODEL -o OUT.stp -e PARAMETRIC.EXE -p CREO_INSTALL -meshChordHeightInMm D
//   -meshAngleControl D -attribLevel S -gdtLevel S -suppGeomLevel S -appVersion V -importQuilts B
//   [-familyInstanceName N] [-simplifiedRepName N] [-qip]
// and two lines on standard input (the Windchill user and password; no Windchill here). It reads
// the model and writes NAME.xml beside OUT.stp (NAME being the model's file name up to its first
// dot) in the form the format reads; it writes no STEP file, so the format takes the meshes from
// the XML. Its messages go to the format over the log pipe. It exits with 0, or with a toolkit
// error code (PRO_TK_*): -2 bad arguments, -4 a model file missing, -16 a line it can't read,
// -94 no Creo install at -p or -e.
//
// A model file is text. Its first line is the Creo header (#UGC...) and is not read further.
// After it, blank lines and lines starting with '#' are skipped; the others are, in millimetres:
//   box X0 Y0 Z0 X1 Y1 Z1     a part's block between two corners (a part may have several)
//   color R G B               a part's colour, each 0 to 1
//   component FILE X Y Z [A]  an assembly's component: the model FILE of the same folder, turned
//                             A degrees about Z, then moved by X Y Z
// A model whose file name holds ".asm" is an assembly, any other a part. For example bracket.asm:
//   #UGC:2 ASSEMBLY 1
//   component plate.prt 0 0 0
//   component pin.prt 10 10 5
//   component pin.prt 90 10 5 45
//
// The XML: a PMI root; one Component per model (ownerName its upper-case name, type and
// ownerType PART or ASSEMBLY, id and ownerId numbered in reading order); a part's ComponentColor
// and SimpReps/SimpRep/PartMesh, one SurfaceMesh per block face (surfaceId, triangles tri0...,
// Points and Normals); Product/ProductComponent for the model read, each component a Feature
// holding its ProductComponent with its matrix (rows: X axis, Y axis, Z axis, translation).
// Lengths in the XML are in metres.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Xml;

[assembly: AssemblyInformationalVersion("11.0.0.0")]
[assembly: AssemblyFileVersion("11.0.0.0")]

namespace CreoTranslator
{
    internal class TranslatorError : Exception
    {
        public TranslatorError(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    internal class Model
    {
        public string Name;
        public bool IsAssembly;
        public int Id;
        public double[] Color;
        public readonly List<double[]> Boxes = new List<double[]>();
        public readonly List<(Model Model, string Matrix)> Components = new List<(Model, string)>();
    }

    internal static class Translator
    {
        private const int BadInputs = -2, NotFound = -4, InvalidFile = -16, StartupFail = -94;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static StreamWriter logPipe;

        private static int Main(string[] args)
        {
            Dictionary<string, string> options = ReadOptions(args);
            Console.In.ReadLine();
            Console.In.ReadLine();
            ConnectLogPipe(options.TryGetValue("logpipe", out string pipeName) ? pipeName : null);
            try
            {
                if (!options.ContainsKey("i") || !options.ContainsKey("o"))
                    throw new TranslatorError(BadInputs, "Usage: CoreProToolkit11Translator -i MODEL -o OUT.stp -e PARAMETRIC.EXE -p CREO_INSTALL ...");
                if (!File.Exists(options["e"] ?? "") || !File.Exists(Path.Combine(options["p"] ?? "", "x86e_win64", "obj", "xtop.exe")))
                    throw new TranslatorError(StartupFail, "Creo Parametric could not be started from " + options["e"] + " (install " + options["p"] + ").");

                var models = new Dictionary<string, Model>(StringComparer.OrdinalIgnoreCase);
                Model top = ReadModel(Path.GetFullPath(options["i"]), models);
                string xmlFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(options["o"])), Path.GetFileName(options["i"]).Split('.')[0] + ".xml");
                WriteXml(xmlFile, top, models.Values);
                Log(2, "Read " + models.Count + " models of " + top.Name + " and wrote " + xmlFile);
                return 0;
            }
            catch (TranslatorError error)
            {
                Log(4, error.Message);
                return error.Code;
            }
            finally
            {
                logPipe?.Dispose();
            }
        }

        private static Dictionary<string, string> ReadOptions(string[] args)
        {
            var options = new Dictionary<string, string> { ["e"] = null, ["p"] = null };
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-", StringComparison.Ordinal))
                    options[args[i].Substring(1)] = i + 1 < args.Length && !args[i + 1].StartsWith("-", StringComparison.Ordinal) ? args[++i] : "";
            }

            return options;
        }

        /// <summary>
        /// The format's PipedLogReceiver reads lines: a level number, then the message.
        /// </summary>
        private static void ConnectLogPipe(string pipeName)
        {
            if (string.IsNullOrEmpty(pipeName))
                return;
            try
            {
                var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
                pipe.Connect(5000);
                logPipe = new StreamWriter(pipe) { AutoFlush = true };
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                Console.Error.WriteLine("No log pipe " + pipeName + ": " + ex.Message);
            }
        }

        private static void Log(int level, string message)
        {
            Console.WriteLine(message);
            if (logPipe != null)
            {
                logPipe.WriteLine(level.ToString(Invariant));
                logPipe.WriteLine(message);
            }
        }

        /// <summary>
        /// Reads a model and, for an assembly, the models of its components; a model used more
        /// than once is read once.
        /// </summary>
        private static Model ReadModel(string file, Dictionary<string, Model> models)
        {
            string name = Path.GetFileName(file).Split('.')[0].ToUpperInvariant();
            if (models.TryGetValue(name, out Model known))
                return known;
            if (!File.Exists(file))
                throw new TranslatorError(NotFound, "Model file not found: " + file);

            var model = new Model { Name = name, IsAssembly = Path.GetFileName(file).ToLowerInvariant().Contains(".asm"), Id = models.Count + 1 };
            models.Add(name, model);
            string[] lines = File.ReadAllLines(file);
            for (int n = 1; n < lines.Length; n++)
            {
                string[] words = lines[n].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
                    continue;
                try
                {
                    if (words[0] == "box" && words.Length == 7 && !model.IsAssembly)
                        model.Boxes.Add(words.Skip(1).Select(w => double.Parse(w, Invariant) / 1000).ToArray());
                    else if (words[0] == "color" && words.Length == 4 && !model.IsAssembly)
                        model.Color = words.Skip(1).Select(w => double.Parse(w, Invariant)).ToArray();
                    else if (words[0] == "component" && (words.Length == 5 || words.Length == 6) && model.IsAssembly)
                        model.Components.Add((ReadModel(Path.Combine(Path.GetDirectoryName(file), words[1]), models), Placement(words.Skip(2).Select(w => double.Parse(w, Invariant)).ToArray())));
                    else
                        throw new FormatException();
                }
                catch (FormatException)
                {
                    throw new TranslatorError(InvalidFile, $"{file} line {n + 1} can't be read: {lines[n]}");
                }
            }

            return model;
        }

        /// <summary>
        /// The matrix of a turn about Z followed by a move, X Y Z in millimetres.
        /// </summary>
        private static string Placement(double[] values)
        {
            double angle = values.Length == 4 ? values[3] * Math.PI / 180 : 0;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return string.Join(" ", new[] { c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, values[0] / 1000, values[1] / 1000, values[2] / 1000, 1 }.Select(v => v.ToString("R", Invariant)));
        }

        private static void WriteXml(string file, Model top, IEnumerable<Model> models)
        {
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("PMI");
                writer.WriteAttributeString("creoInstallVersionCode", "110");
                foreach (Model model in models)
                {
                    writer.WriteStartElement("Component");
                    WriteOwner(writer, model);
                    writer.WriteAttributeString("ownerType", model.IsAssembly ? "ASSEMBLY" : "PART");
                    writer.WriteAttributeString("ownerId", model.Id.ToString(Invariant));
                    writer.WriteAttributeString("lengthUnitName", "mm");
                    if (model.Color != null)
                    {
                        writer.WriteStartElement("ComponentColor");
                        for (int i = 0; i < 3; i++)
                            writer.WriteAttributeString("rgb".Substring(i, 1), model.Color[i].ToString("R", Invariant));
                        writer.WriteEndElement();
                    }

                    if (model.Boxes.Count > 0)
                        WriteMesh(writer, model);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("Product");
                WriteProductComponent(writer, top, "I");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteOwner(XmlWriter writer, Model model)
        {
            writer.WriteAttributeString("ownerName", model.Name);
            writer.WriteAttributeString("type", model.IsAssembly ? "ASSEMBLY" : "PART");
            writer.WriteAttributeString("id", model.Id.ToString(Invariant));
        }

        private static void WriteProductComponent(XmlWriter writer, Model model, string matrix)
        {
            writer.WriteStartElement("ProductComponent");
            WriteOwner(writer, model);
            writer.WriteAttributeString("ownerId", model.Id.ToString(Invariant));
            writer.WriteAttributeString("matrix", matrix);
            writer.WriteAttributeString("isPlaced", "true");
            int featureId = 0;
            foreach (var component in model.Components)
            {
                writer.WriteStartElement("Feature");
                writer.WriteAttributeString("id", (++featureId).ToString(Invariant));
                WriteProductComponent(writer, component.Model, component.Matrix);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Each block face is four points and two triangles. The format turns each triangle it
        /// reads (it swaps the last two corners), so they are written turned the other way.
        /// </summary>
        private static void WriteMesh(XmlWriter writer, Model model)
        {
            writer.WriteStartElement("SimpReps");
            writer.WriteStartElement("SimpRep");
            writer.WriteAttributeString("name", model.Name);
            writer.WriteStartElement("PartMesh");
            int surfaceId = 0;
            foreach (double[] b in model.Boxes)
            {
                double x0 = Math.Min(b[0], b[3]), y0 = Math.Min(b[1], b[4]), z0 = Math.Min(b[2], b[5]);
                double x1 = Math.Max(b[0], b[3]), y1 = Math.Max(b[1], b[4]), z1 = Math.Max(b[2], b[5]);
                // Each face's corners go anticlockwise seen from outside, then its outward normal.
                var faces = new[]
                {
                    new[] { x0, y0, z0, x0, y1, z0, x1, y1, z0, x1, y0, z0, 0, 0, -1 },
                    new[] { x0, y0, z1, x1, y0, z1, x1, y1, z1, x0, y1, z1, 0, 0, 1 },
                    new[] { x0, y0, z0, x1, y0, z0, x1, y0, z1, x0, y0, z1, 0, -1, 0 },
                    new[] { x1, y1, z0, x0, y1, z0, x0, y1, z1, x1, y1, z1, 0, 1, 0 },
                    new[] { x0, y1, z0, x0, y0, z0, x0, y0, z1, x0, y1, z1, -1, 0, 0 },
                    new[] { x1, y0, z0, x1, y1, z0, x1, y1, z1, x1, y0, z1, 1, 0, 0 },
                };
                foreach (double[] face in faces)
                {
                    writer.WriteStartElement("SurfaceMesh");
                    writer.WriteAttributeString("surfaceId", (++surfaceId).ToString(Invariant));
                    writer.WriteAttributeString("tri0", "0 2 1");
                    writer.WriteAttributeString("tri1", "0 3 2");
                    writer.WriteStartElement("Points");
                    for (int corner = 0; corner < 4; corner++)
                        writer.WriteAttributeString("v" + corner, Point(face, corner * 3));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Normals");
                    for (int corner = 0; corner < 4; corner++)
                        writer.WriteAttributeString("v" + corner, Point(face, 12));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static string Point(double[] values, int start)
        {
            return string.Join(" ", values.Skip(start).Take(3).Select(v => v.ToString("R", Invariant)));
        }
    }
}
