// Part of the stand-in for the JT toolkit (see Jtk.cs): the entities behind the handles of the
// Jtk* structs, and the reading and writing of the plain file form described at the top of Jtk.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// An entity behind a handle: the unmanaged memory a Jtk* pointer points to holds its handle.
/// </summary>
internal abstract class JtkObject
{
    private static readonly Dictionary<int, JtkObject> Handles = new Dictionary<int, JtkObject>();
    private static int lastHandle;

    protected JtkObject()
    {
        lock (Handles)
        {
            Handle = ++lastHandle;
            Handles[Handle] = this;
        }

        Pointer = Marshal.AllocHGlobal(sizeof(int));
        Marshal.WriteInt32(Pointer, Handle);
    }

    public int Handle { get; }

    public IntPtr Pointer { get; }

    public static JtkObject Get(int handle)
    {
        lock (Handles)
        {
            return Handles.TryGetValue(handle, out JtkObject entity) ? entity : throw new InvalidOperationException("The JT entity " + handle + " was deleted.");
        }
    }

    public void Free()
    {
        lock (Handles)
        {
            if (!Handles.Remove(Handle))
                return;
        }

        Marshal.FreeHGlobal(Pointer);
    }
}

internal class JtkNode : JtkObject
{
    public JtkNode(JtkModel model, JtkEntity.TypeID type, string name, int id = 0)
    {
        Model = model;
        Type = type;
        Name = name ?? "";
        Id = id == 0 ? model.NewId() : id;
        model.Nodes.Add(this);
        if (model.Root == null)
            model.Root = this;
    }

    public JtkModel Model { get; }
    public JtkEntity.TypeID Type { get; }
    public int Id { get; }
    public string Name { get; set; }
    public JtkNode Parent { get; set; }
    public List<JtkNode> Children { get; } = new List<JtkNode>();
    public JtkNode Original { get; set; }
    public JtkUnits Units { get; set; } = JtkUnits.JtkMETERS;
    public double[] Transform { get; set; }
    public float[] Color { get; set; }
    public List<KeyValuePair<string, object>> Attributes { get; } = new List<KeyValuePair<string, object>>();
    public List<JtkPmi> Pmi { get; } = new List<JtkPmi>();
    public string ExternalFile { get; set; }
    public byte[] Brep { get; set; }
    public List<float[]> Vertices { get; set; } = new List<float[]>();
    public List<JtkFace> Faces { get; set; } = new List<JtkFace>();
}

internal class JtkFace
{
    public int Id;
    public float[] Color;
    public List<int[]> Triangles = new List<int[]>();
}

internal class JtkAssociation
{
    public JtkNode Part;
    public bool IsFace;
    public int Id;
}

internal class JtkPmi : JtkObject
{
    public JtkPmi(JtkModel model, JtkEntity.TypeID type, JtkNode owner, int id = 0)
    {
        Type = type;
        Owner = owner;
        Id = id == 0 ? model.NewId() : id;
        model.Pmi.Add(this);
    }

    public JtkEntity.TypeID Type { get; }
    public int Id { get; }
    public JtkNode Owner { get; }
    public string Name { get; set; } = "";
    public int PmiType { get; set; }
    public List<double[]> Polylines { get; } = new List<double[]>();
    public List<JtkAssociation> Associations { get; } = new List<JtkAssociation>();
    public bool Parallel { get; set; }
    public double[] Camera { get; set; }
    public List<double[]> ClippingPlanes { get; } = new List<double[]>();
    public List<KeyValuePair<int, string>> Shown { get; } = new List<KeyValuePair<int, string>>();
    public List<Tuple<int, JtkNode, double[]>> Placements { get; } = new List<Tuple<int, JtkNode, double[]>>();
}

internal class JtkNativeMap : JtkObject
{
    public Dictionary<int, IntPtr> Entries { get; } = new Dictionary<int, IntPtr>();
}

/// <summary>
/// A JT file: its nodes (the root first) and PMI entities, as read or as made for writing.
/// </summary>
internal class JtkModel
{
    private const string Header = "STAND-IN JT 1";
    private int lastId;
    private string folder = "";

    public JtkNode Root { get; set; }
    public List<JtkNode> Nodes { get; } = new List<JtkNode>();
    public List<JtkPmi> Pmi { get; } = new List<JtkPmi>();

    public int NewId() => ++lastId;

    public static JtkObject Get(int handle) => JtkObject.Get(handle);

    public static unsafe T* PointerOf<T>(JtkObject entity) where T : unmanaged => entity == null ? null : (T*)entity.Pointer;

    public JtkNode FindNode(int id) => Nodes.FirstOrDefault(node => node.Id == id);

    public void Delete()
    {
        Nodes.ForEach(node => node.Free());
        Pmi.ForEach(pmi => pmi.Free());
    }

    #region Reading

    public static JtkModel Read(string fileName)
    {
        var model = new JtkModel { folder = Path.GetDirectoryName(Path.GetFullPath(fileName)) };
        try
        {
            model.Parse(File.ReadAllLines(fileName));
        }
        catch
        {
            model.Delete();
            throw;
        }

        return model;
    }

    /// <summary>
    /// In this stub, reading takes only its own tab-separated text form, and a bad line gives a
    /// FormatException naming that line, unlike the JT toolkit, which reads the binary JT format.
    /// </summary>
    private void Parse(string[] lines)
    {
        if (lines.Length == 0 || lines[0].Trim() != Header)
            throw new FormatException("Not a JT file of the toolkit stand-in: it must start with '" + Header + "'.");

        var links = new List<Action>();
        object last = null;
        JtkFace face = null;
        for (int number = 2; number <= lines.Length; number++)
        {
            string line = lines[number - 1].TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                continue;
            try
            {
                string[] fields = line.Split('\t');
                last = ReadEntry(fields, last, ref face, links);
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidCastException || ex is ArgumentException)
            {
                throw new FormatException("Line " + number + " of the JT file: " + ex.Message, ex);
            }
        }

        links.ForEach(link => link());
        if (Root == null)
            throw new FormatException("The JT file holds no node.");
        lastId = Math.Max(Nodes.Max(node => node.Id), Pmi.Count == 0 ? 0 : Pmi.Max(pmi => pmi.Id));
    }

    private object ReadEntry(string[] fields, object last, ref JtkFace face, List<Action> links)
    {
        JtkNode node = last as JtkNode;
        JtkPmi pmi = last as JtkPmi;
        switch (fields[0])
        {
            case "assembly":
            case "part":
            case "instance":
                var type = fields[0] == "assembly" ? JtkEntity.TypeID.JtkASSEMBLY : fields[0] == "part" ? JtkEntity.TypeID.JtkPART : JtkEntity.TypeID.JtkINSTANCE;
                var created = new JtkNode(this, type, "", Int(fields[1]));
                if (type == JtkEntity.TypeID.JtkINSTANCE)
                    links.Add(() => created.Original = NodeById(fields[3]));
                else
                    created.Units = (JtkUnits)Enum.Parse(typeof(JtkUnits), "Jtk" + fields[3]);
                if (fields[2] != "-")
                    links.Add(() => { created.Parent = NodeById(fields[2]); created.Parent.Children.Add(created); });
                return created;
            case "name":
                if (node != null)
                    node.Name = fields[1];
                else
                    Of(pmi).Name = fields[1];
                return last;
            case "transform":
                Of(node).Transform = Doubles(fields[1], 16);
                return last;
            case "color":
                Of(node).Color = Floats(fields[1], 4);
                return last;
            case "attribute":
                Of(node).Attributes.Add(new KeyValuePair<string, object>(fields[2], AttributeValue(fields[1], fields[3])));
                return last;
            case "file":
                Of(node).ExternalFile = fields[1];
                return last;
            case "brep":
                Of(node).Brep = Convert.FromBase64String(fields[1]);
                return last;
            case "vertex":
                Of(node).Vertices.Add(Floats(fields[1], 3).Concat(Floats(fields[2], 3)).ToArray());
                return last;
            case "face":
                face = new JtkFace { Id = Int(fields[1]), Color = fields.Length > 2 ? Floats(fields[2], 4) : null };
                Of(node).Faces.Add(face);
                return last;
            case "triangle":
                if (face == null || !Of(node).Faces.Contains(face))
                    throw new FormatException("A triangle comes before any face of its part.");
                face.Triangles.Add(new[] { Int(fields[1]), Int(fields[2]), Int(fields[3]) });
                return last;
            case "pmi":
            case "modelview":
                var owner = NodeById(fields[2]);
                var entity = new JtkPmi(this, fields[0] == "pmi" ? JtkEntity.TypeID.JtkPMIENTITY : JtkEntity.TypeID.JtkPMIMODELVIEW, owner, Int(fields[1]));
                if (fields[0] == "pmi")
                    entity.PmiType = Int(fields[3]);
                owner.Pmi.Add(entity);
                return entity;
            case "polyline":
                Of(pmi).Polylines.Add(fields.Skip(1).SelectMany(point => Doubles(point, 3)).ToArray());
                return last;
            case "association":
                Of(pmi).Associations.Add(new JtkAssociation { Part = NodeById(fields[1]), IsFace = fields[2] == "face", Id = Int(fields[3]) });
                return last;
            case "camera":
                Of(pmi).Parallel = fields[1] == "parallel";
                pmi.Camera = Doubles(fields[2], 3).Concat(Doubles(fields[3], 3)).Concat(Doubles(fields[4], 3)).Concat(fields.Skip(5).Take(3).Select(Double)).ToArray();
                return last;
            case "clip":
                Of(pmi).ClippingPlanes.Add(Doubles(fields[1], 3).Concat(Doubles(fields[2], 3)).ToArray());
                return last;
            case "show":
                Of(pmi).Shown.Add(new KeyValuePair<int, string>(Int(fields[1]), fields[2]));
                return last;
            case "place":
                Of(pmi).Placements.Add(Tuple.Create(Int(fields[1]), NodeById(fields[2]), Doubles(fields[3], 16)));
                return last;
            default:
                throw new FormatException("Unknown entry: " + fields[0]);
        }
    }

    private static T Of<T>(T entity) where T : class => entity ?? throw new FormatException("The entry belongs to no " + (typeof(T) == typeof(JtkNode) ? "node" : "PMI entity") + " before it.");

    private JtkNode NodeById(string id) => FindNode(Int(id)) ?? throw new FormatException("No node has the id " + id + ".");

    private static object AttributeValue(string type, string text)
    {
        switch (type)
        {
            case "string": return text;
            case "int": return Int(text);
            case "double": return Double(text);
            case "bool": return bool.Parse(text);
            default: throw new FormatException("Unknown attribute type: " + type);
        }
    }

    private static int Int(string text) => int.Parse(text, CultureInfo.InvariantCulture);

    private static double Double(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

    private static double[] Doubles(string text, int count)
    {
        var values = text.Split(',').Select(Double).ToArray();
        return values.Length == count ? values : throw new FormatException("Expected " + count + " values: " + text);
    }

    private static float[] Floats(string text, int count) => Doubles(text, count).Select(value => (float)value).ToArray();

    /// <summary>
    /// The shape and b-rep of a part from the file it names, beside this model's file.
    /// </summary>
    public void LoadExternal(JtkNode part)
    {
        if (part.ExternalFile == null)
            throw new InvalidOperationException("The part keeps its shape in this file.");
        var external = Read(Path.Combine(folder, part.ExternalFile));
        part.Vertices = external.Root.Vertices;
        part.Faces = external.Root.Faces;
        part.Brep = external.Root.Brep;
        external.Delete();
    }

    #endregion Reading

    #region Writing

    /// <summary>
    /// In this stub, writing gives the same text form and not a binary JT file as the JT toolkit
    /// writes.
    /// </summary>
    public void Write(string fileName, bool perPartFiles)
    {
        var text = new StringBuilder(Header).Append('\n');
        foreach (var node in Nodes)
        {
            if (node.Type == JtkEntity.TypeID.JtkINSTANCE)
                Line(text, "instance", node.Id, node.Parent?.Id.ToString(CultureInfo.InvariantCulture) ?? "-", node.Original.Id);
            else
                Line(text, node.Type == JtkEntity.TypeID.JtkASSEMBLY ? "assembly" : "part", node.Id, node.Parent?.Id.ToString(CultureInfo.InvariantCulture) ?? "-", node.Units.ToString().Substring(3));
            if (node.Name.Length > 0)
                Line(text, "name", node.Name);
            if (node.Transform != null)
                Line(text, "transform", Values(node.Transform));
            if (node.Color != null)
                Line(text, "color", Values(node.Color));
            foreach (var attribute in node.Attributes)
                Line(text, "attribute", AttributeType(attribute.Value), attribute.Key, Convert.ToString(attribute.Value, CultureInfo.InvariantCulture));
            if (node.Type != JtkEntity.TypeID.JtkPART)
                continue;
            if (perPartFiles && node.ExternalFile == null && (node.Vertices.Count > 0 || node.Brep != null))
            {
                string partFile = Path.GetFileNameWithoutExtension(fileName) + "_" + node.Id.ToString(CultureInfo.InvariantCulture) + ".jt";
                var shape = new StringBuilder(Header).Append('\n');
                Line(shape, "part", node.Id, "-", node.Units.ToString().Substring(3));
                WriteShape(shape, node);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), partFile), shape.ToString());
                Line(text, "file", partFile);
            }
            else
            {
                if (node.ExternalFile != null)
                    Line(text, "file", node.ExternalFile);
                WriteShape(text, node);
            }
        }

        Pmi.ForEach(pmi => WritePmi(text, pmi));
        File.WriteAllText(fileName, text.ToString());
    }

    private static void WriteShape(StringBuilder text, JtkNode part)
    {
        if (part.Brep != null)
            Line(text, "brep", Convert.ToBase64String(part.Brep));
        foreach (var vertex in part.Vertices)
            Line(text, "vertex", Values(vertex.Take(3)), Values(vertex.Skip(3)));
        foreach (var face in part.Faces)
        {
            if (face.Color == null)
                Line(text, "face", face.Id);
            else
                Line(text, "face", face.Id, Values(face.Color));
            face.Triangles.ForEach(triangle => Line(text, "triangle", triangle[0], triangle[1], triangle[2]));
        }
    }

    private static void WritePmi(StringBuilder text, JtkPmi pmi)
    {
        if (pmi.Type == JtkEntity.TypeID.JtkPMIMODELVIEW)
            Line(text, "modelview", pmi.Id, pmi.Owner.Id);
        else
            Line(text, "pmi", pmi.Id, pmi.Owner.Id, pmi.PmiType);
        if (pmi.Name.Length > 0)
            Line(text, "name", pmi.Name);
        foreach (var polyline in pmi.Polylines)
            Line(text, new object[] { "polyline" }.Concat(Enumerable.Range(0, polyline.Length / 3).Select(point => Values(polyline.Skip(3 * point).Take(3)))).ToArray());
        foreach (var association in pmi.Associations)
            Line(text, "association", association.Part.Id, association.IsFace ? "face" : "edge", association.Id);
        if (pmi.Camera != null)
            Line(text, "camera", pmi.Parallel ? "parallel" : "perspective", Values(pmi.Camera.Take(3)), Values(pmi.Camera.Skip(3).Take(3)), Values(pmi.Camera.Skip(6).Take(3)), pmi.Camera[9], pmi.Camera[10], pmi.Camera[11]);
        foreach (var plane in pmi.ClippingPlanes)
            Line(text, "clip", Values(plane.Take(3)), Values(plane.Skip(3)));
        foreach (var shown in pmi.Shown)
            Line(text, "show", shown.Key, shown.Value);
        foreach (var placement in pmi.Placements)
            Line(text, "place", placement.Item1, placement.Item2.Id, Values(placement.Item3));
    }

    private static string AttributeType(object value)
    {
        switch (value)
        {
            case int _: return "int";
            case double _:
            case float _: return "double";
            case bool _: return "bool";
            default: return "string";
        }
    }

    private static string Values<T>(IEnumerable<T> values) where T : IFormattable => string.Join(",", values.Select(value => value.ToString("R", CultureInfo.InvariantCulture)));

    /// <summary>One entry; tabs and line breaks in its texts become blanks.</summary>
    private static void Line(StringBuilder text, params object[] fields)
    {
        text.Append(string.Join("\t", fields.Select(field => Convert.ToString(field, CultureInfo.InvariantCulture).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')))).Append('\n');
    }

    #endregion Writing
}
