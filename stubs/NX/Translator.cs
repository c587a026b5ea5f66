// Stand-in for NX and for the NX Open program the NX format (003) has it run,
// CoreNXOpenTranslator.exe; neither can be had. The build lays out a stand-in NX install
// (bin/<configuration>/install) holding UGII/run_managed.exe, a copy of this program with NX's
// version (file version 2212): started under that name it is NX's launcher of managed programs,
// and starts the program it is given (its first argument) with the other arguments, waits for it
// and ends with its exit code. Started under its own name it is the translator:
//   CoreNXOpenTranslator -i MODEL.prt -o JT_FOLDER -p NX_INSTALL -pid PID -version V -debugFileName F
// It connects to the format's service (INXAdvancedFormatService) at the loopback TCP address the
// format leaves in SELMEVEX_NX_SERVICE_TCP, else at net.pipe://localhost/NXAdvanced/PID/
// CoreNXOpenTranslatorService, and calls it as the real one would: ReportNXVersion (the major file
// version of the install's UGII/run_managed.exe), GetImportPreferences, UpdateJtConfigFile (with the
// layers of the layer categories the preferences' LayerCategoryFilter names, comma separated),
// IsAssemblyImport, AddComponentAttributes (unless attributes are not imported), AddCutViewInfo
// (when cut views are imported) and Log. Then, as NX's JT translator does with the tessUG.config
// that UGII_PV_TESS_CONFIG_FILE names, it leaves out the components on layers that config turns
// off (checkLayers = true, layerOFF = "n,n..."), writes JT_FOLDER/MODEL.jt in the JT toolkit
// stand-in's form (stubs/JtOpenToolkit/Jtk.cs) and, for each cut view, JT_FOLDER/<view id>.x_t in
// the kernel stand-in's form (stubs/ParasolidKernel/PsKernel.cs). A model it can't read is
// reported with ReportImportErrors, and nothing is written. It exits with 0, or 1 when it wrote
// nothing. -version and -debugFileName are taken and not used.
//
// A model file (.prt) is text. Its first line is "STAND-IN NX PART 1"; after it, blank lines and
// lines starting with '#' are skipped; the others are, fields separated by blanks, lengths in
// millimetres and points as x,y,z:
//   part <id> <name>                   a part of the model
//   box <point> <point>                a block of the part before, between two corners
//   layer <n>                          the layer of the part before (1 when not given)
//   component <id> <part id> <point>   a component of the model: the part, moved by the point
//   attribute <name> <value ...>       an attribute of the part or component before
//   category <name> <n,n...>           a layer category and its layers
//   section <id> <name> <x|y|z> <d>    a cut view: the model cut where that coordinate is d,
//                                      keeping what lies below, seen from above the cut
// The ids are NX's own (a component's id is the CADID the format matches), all above 0, e.g.:
//   STAND-IN NX PART 1
//   part 1 PLATE
//   box 0,0,0 100,50,5
//   attribute Material Steel
//   part 2 PIN
//   box -2,-2,0 2,2,20
//   component 101 1 0,0,0
//   component 102 2 10,10,5
//   attribute Finish Galvanized
//
// The JT: a root assembly named after the model holding one instance (the model's root instance)
// of the model's assembly, which holds an instance of a part for each component, moved as the
// component is and with the component's id as its int attribute CADID; a part has its name, its
// attributes (string) and its blocks as a b-rep (the kernel's part text, in metres). A cut view's
// .x_t holds, in metres and in the model's coordinates, a part for each component cut, the blocks
// below the cut, with the component's id as its attribute UG2/LINK_INFORMATION.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

[assembly: AssemblyFileVersion("2212.0.0.0")]
[assembly: AssemblyInformationalVersion("2212.0.0.0")]

namespace NXStandIn
{
    internal class NXPart
    {
        public uint Id;
        public string Name;
        public int Layer = 1;
        public readonly List<double[]> Boxes = new List<double[]>();
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }

    internal class NXComponent
    {
        public uint Id;
        public NXPart Part;
        public double[] Offset;
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }

    internal class NXSection
    {
        public uint Id;
        public string Name;
        public int Axis;
        public double At;
    }

    internal class NXModel
    {
        public const string Header = "STAND-IN NX PART 1";
        public readonly List<NXPart> Parts = new List<NXPart>();
        public readonly List<NXComponent> Components = new List<NXComponent>();
        public readonly Dictionary<string, int[]> Categories = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        public readonly List<NXSection> Sections = new List<NXSection>();

        /// <summary>Reads a model file; throws IOException or FormatException.</summary>
        public static NXModel Read(string file)
        {
            string[] lines = File.ReadAllLines(file);
            if (lines.Length == 0 || lines[0].Trim() != Header)
                throw new FormatException(file + " is not an NX part of the stand-in: it must start with '" + Header + "'.");
            var model = new NXModel();
            object last = null;
            for (int n = 1; n < lines.Length; n++)
            {
                string[] fields = lines[n].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0 || fields[0].StartsWith("#", StringComparison.Ordinal))
                    continue;
                try
                {
                    last = model.ReadEntry(fields, last);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
                {
                    throw new FormatException(file + " line " + (n + 1) + " can't be read: " + lines[n].Trim(), ex);
                }
            }

            return model;
        }

        private object ReadEntry(string[] fields, object last)
        {
            switch (fields[0])
            {
                case "part":
                    var part = new NXPart { Id = uint.Parse(fields[1], CultureInfo.InvariantCulture), Name = fields[2] };
                    Parts.Add(part);
                    return part;
                case "box":
                    Of<NXPart>(last).Boxes.Add(Point(fields[1]).Concat(Point(fields[2])).ToArray());
                    return last;
                case "layer":
                    Of<NXPart>(last).Layer = int.Parse(fields[1], CultureInfo.InvariantCulture);
                    return last;
                case "component":
                    var component = new NXComponent { Id = uint.Parse(fields[1], CultureInfo.InvariantCulture), Offset = Point(fields[3]) };
                    component.Part = Parts.FirstOrDefault(p => p.Id.ToString(CultureInfo.InvariantCulture) == fields[2]) ?? throw new FormatException("no part " + fields[2]);
                    Components.Add(component);
                    return component;
                case "attribute":
                    var attributes = (last as NXPart)?.Attributes ?? Of<NXComponent>(last).Attributes;
                    attributes[fields[1]] = string.Join(" ", fields.Skip(2));
                    return last;
                case "category":
                    Categories[fields[1]] = fields[2].Split(',').Select(layer => int.Parse(layer, CultureInfo.InvariantCulture)).ToArray();
                    return last;
                case "section":
                    int axis = "xyz".IndexOf(fields[3], StringComparison.Ordinal);
                    if (fields[3].Length != 1 || axis < 0)
                        throw new FormatException("no axis " + fields[3]);
                    Sections.Add(new NXSection { Id = uint.Parse(fields[1], CultureInfo.InvariantCulture), Name = fields[2], Axis = axis, At = Number(fields[4]) });
                    return last;
                default:
                    throw new FormatException("unknown entry " + fields[0]);
            }
        }

        private static T Of<T>(object last) where T : class => last as T ?? throw new FormatException("it follows no " + typeof(T).Name.Substring(2).ToLowerInvariant());

        private static double Number(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static double[] Point(string text)
        {
            double[] point = text.Split(',').Select(Number).ToArray();
            return point.Length == 3 ? point : throw new FormatException("not a point: " + text);
        }
    }

    internal static class Translator
    {
        private static int Main(string[] args)
        {
            if (string.Equals(Path.GetFileName(Assembly.GetEntryAssembly().Location), "run_managed.exe", StringComparison.OrdinalIgnoreCase))
                return RunManaged(args);

            // The program's own libraries are in the program's folder, above this one (NXTranslator).
            string programFolder = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string library = Path.Combine(programFolder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(library) ? Assembly.LoadFrom(library) : null;
            };
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (!options.ContainsKey("-i") || !options.ContainsKey("-o") || !options.ContainsKey("-p") || !options.ContainsKey("-pid"))
            {
                Console.Error.WriteLine("Usage: CoreNXOpenTranslator -i MODEL.prt -o JT_FOLDER -p NX_INSTALL -pid PID [-version V] [-debugFileName F]");
                return 1;
            }

            return Translate(options["-i"], options["-o"], options["-p"], options["-pid"]);
        }

        /// <summary>
        /// NX's launcher: runs the managed program it is given.
        /// </summary>
        private static int RunManaged(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: run_managed PROGRAM [ARGUMENTS]");
                return 1;
            }

            string arguments = string.Join(" ", args.Skip(1).Select(arg => "\"" + arg.Replace("\"", "\\\"") + "\""));
            using (Process program = Process.Start(new ProcessStartInfo(args[0], arguments) { UseShellExecute = false }))
            {
                program.WaitForExit();
                return program.ExitCode;
            }
        }

        private static INXAdvancedFormatService Connect(string pid)
        {
            string tcpAddress = Environment.GetEnvironmentVariable("SELMEVEX_NX_SERVICE_TCP");
            var factory = string.IsNullOrEmpty(tcpAddress)
                ? new ChannelFactory<INXAdvancedFormatService>(new NetNamedPipeBinding { MaxReceivedMessageSize = int.MaxValue }, "net.pipe://localhost/NXAdvanced/" + pid + "/CoreNXOpenTranslatorService")
                : new ChannelFactory<INXAdvancedFormatService>(new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, tcpAddress);
            return factory.CreateChannel();
        }

        private static int Translate(string modelFile, string jtFolder, string nxInstall, string pid)
        {
            INXAdvancedFormatService service = Connect(pid);
            try
            {
                int version = FileVersionInfo.GetVersionInfo(Path.Combine(nxInstall, "UGII", "run_managed.exe")).FileMajorPart;
                service.ReportNXVersion("NX " + version.ToString(CultureInfo.InvariantCulture));
                NXAdvancedImportOptions preferences = service.GetImportPreferences();
                NXModel model;
                try
                {
                    model = NXModel.Read(modelFile);
                }
                catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
                {
                    service.Log(LogLevel.Error, ex.Message);
                    service.ReportImportErrors(ex.Message);
                    return 1;
                }

                var categories = (preferences.LayerCategoryFilter ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim());
                service.UpdateJtConfigFile(jtFolder, version, categories.SelectMany(name => model.Categories.TryGetValue(name, out int[] layers) ? layers : new int[0]).Distinct().ToList());
                HashSet<int> hiddenLayers = HiddenLayers(Environment.GetEnvironmentVariable("UGII_PV_TESS_CONFIG_FILE"));
                List<NXComponent> components = model.Components.Where(component => !hiddenLayers.Contains(component.Part.Layer)).ToList();
                service.IsAssemblyImport = model.Components.Count > 0;
                if (preferences.AttributeImportScope != EScope.None)
                    service.AddComponentAttributes(components.ToDictionary(component => component.Id, component => component.Attributes));
                if (preferences.ImportCutViews && model.Sections.Count > 0)
                    service.AddCutViewInfo(model.Sections.ToDictionary(section => section.Id, section => WriteCutView(jtFolder, section, components)));

                string name = Path.GetFileNameWithoutExtension(modelFile);
                File.WriteAllText(Path.Combine(jtFolder, name + ".jt"), Jt(name, components));
                service.Log(LogLevel.Information, "Wrote " + name + ".jt: " + components.Count + " of the " + model.Components.Count + " components of the model");
                return 0;
            }
            finally
            {
                ((IClientChannel)service).Close();
            }
        }

        /// <summary>
        /// The layers the JT settings file turns off, when it checks layers.
        /// </summary>
        private static HashSet<int> HiddenLayers(string settingsFile)
        {
            var hidden = new HashSet<int>();
            string[] lines = File.Exists(settingsFile) ? File.ReadAllLines(settingsFile) : new string[0];
            string Value(string key) => lines.Select(line => line.Split('=')).Where(pair => pair.Length == 2 && pair[0].Trim() == key).Select(pair => pair[1].Trim().Trim('"')).LastOrDefault();
            if (Value("checkLayers") == "true")
                hidden.UnionWith((Value("layerOFF") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(layer => int.Parse(layer, CultureInfo.InvariantCulture)));
            return hidden;
        }

        private static string Values(IEnumerable<double> values) => string.Join(",", values.Select(value => value.ToString("R", CultureInfo.InvariantCulture)));

        /// <summary>
        /// The kernel's text of blocks given in millimetres, in metres.
        /// </summary>
        private static void Blocks(StringBuilder text, IEnumerable<double[]> boxes)
        {
            int faceId = 1;
            foreach (double[] box in boxes)
            {
                text.Append("box ").Append(faceId).Append(' ').Append(Values(box.Take(3).Select(v => v / 1000))).Append(' ').Append(Values(box.Skip(3).Select(v => v / 1000))).Append('\n');
                faceId += 6;
            }
        }

        private static string Jt(string name, List<NXComponent> components)
        {
            var text = new StringBuilder("STAND-IN JT 1\n");
            text.Append("assembly\t1\t-\tMILLIMETERS\nname\t").Append(name).Append('\n');
            text.Append("instance\t2\t1\t3\nname\t").Append(name).Append('\n');
            text.Append("assembly\t3\t-\tMILLIMETERS\nname\t").Append(name).Append('\n');
            List<NXPart> parts = components.Select(component => component.Part).Distinct().ToList();
            int instanceId = 4 + parts.Count;
            foreach (NXComponent component in components)
            {
                text.Append("instance\t").Append(instanceId++).Append("\t3\t").Append(4 + parts.IndexOf(component.Part)).Append("\nname\t").Append(component.Part.Name).Append('\n');
                text.Append("transform\t1,0,0,0,0,1,0,0,0,0,1,0,").Append(Values(component.Offset)).Append(",1\n");
                text.Append("attribute\tint\tCADID\t").Append(component.Id).Append('\n');
            }

            foreach (NXPart part in parts)
            {
                text.Append("part\t").Append(4 + parts.IndexOf(part)).Append("\t-\tMILLIMETERS\nname\t").Append(part.Name).Append('\n');
                foreach (var attribute in part.Attributes)
                    text.Append("attribute\tstring\t").Append(attribute.Key).Append('\t').Append(attribute.Value).Append('\n');
                var brep = new StringBuilder("part 1\n");
                Blocks(brep, part.Boxes);
                text.Append("brep\t").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(brep.ToString()))).Append('\n');
            }

            return text.ToString();
        }

        /// <summary>
        /// Writes the cut bodies of the view (the components' blocks below the cut, placed) and
        /// gives the view: its name, its origin on the cut at the middle of the model and its
        /// orientation, Z out of the cut towards the viewer, in metres.
        /// </summary>
        private static NXCutViewInfo WriteCutView(string jtFolder, NXSection section, List<NXComponent> components)
        {
            var text = new StringBuilder();
            var low = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var high = new[] { double.MinValue, double.MinValue, double.MinValue };
            foreach (NXComponent component in components)
            {
                var cut = component.Part.Boxes
                    .Select(box => box.Select((value, i) => value + component.Offset[i % 3]).ToArray())
                    .Where(box => Math.Min(box[section.Axis], box[section.Axis + 3]) < section.At)
                    .Select(box => box.Select((value, i) => i % 3 == section.Axis ? Math.Min(value, section.At) : value).ToArray()).ToList();
                foreach (double[] box in cut)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        low[i % 3] = Math.Min(low[i % 3], box[i]);
                        high[i % 3] = Math.Max(high[i % 3], box[i]);
                    }
                }

                if (cut.Count > 0)
                {
                    text.Append("part ").Append(component.Id).Append("\nattribute UG2/LINK_INFORMATION ").Append(component.Id).Append('\n');
                    Blocks(text, cut);
                }
            }

            File.WriteAllText(Path.Combine(jtFolder, section.Id + ".x_t"), text.ToString());
            if (text.Length == 0)
                low = high = new double[3];
            double[] origin = low.Select((value, i) => i == section.Axis ? section.At / 1000 : (value + high[i]) / 2000).ToArray();
            double[] z = new double[3], up = section.Axis == 2 ? new double[] { 0, 1, 0 } : new double[] { 0, 0, 1 };
            z[section.Axis] = 1;
            double[] x = { up[1] * z[2] - up[2] * z[1], up[2] * z[0] - up[0] * z[2], up[0] * z[1] - up[1] * z[0] };
            var orientation = new Matrix4x4(x.Concat(new double[] { 0 }).Concat(up).Concat(new double[] { 0 }).Concat(z).Concat(new double[] { 0, 0, 0, 0, 1 }).ToArray());
            double windowSize = Enumerable.Range(0, 3).Max(i => high[i] - low[i]) / 1000;
            return new NXCutViewInfo(section.Name, null, new Vector3d(origin), orientation, windowSize);
        }
    }
}
