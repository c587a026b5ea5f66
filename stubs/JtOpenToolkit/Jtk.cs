// Stand-in for the JT toolkit (JT Open), which no registry serves: the Jtk* types the JT wrapper
// (005, JtOpen) uses, with only the members it calls. As in the toolkit the wrapper reaches every
// entity through an unmanaged pointer and casts one pointer type to another (a part is a unit
// hierarchy is a hierarchy), so each type here is an unmanaged struct with the same single field,
// a handle to the entity, which JtkModel.cs keeps. The toolkit reads and writes no real JT files:
// a "JT file" here is a plain text form of its own, read and written by JtkModel.cs:
//
//   STAND-IN JT 1                               the first line
//   One entry a line, its fields separated by tabs; blank lines and lines starting with # are
//   skipped. Numbers use '.'; a point or vector is x,y,z and a colour r,g,b,a (0 to 1).
//
//   assembly <id> <parent id or -> <units>       a node; the first node of the file is its root,
//   part <id> <parent id or -> <units>           a node without a parent is only the original of
//   instance <id> <parent id or -> <original id> instances; units: MILLIMETERS, METERS, INCHES...
//   name <text>                                  the name of the entity of the line before
//   transform <16 values, comma separated>       of the node before, row by row, the translation
//                                                in the last row, in its parent's units
//   color <r,g,b,a>                              of the node before
//   attribute <string|int|double|bool> <name> <value>   of the node before
//   file <file name>                             the part before keeps its shape in that file,
//                                                beside this one (loaded on request)
//   brep <base64>                                the part's b-rep, the geometry kernel's bytes
//   vertex <x,y,z> <nx,ny,nz>                    a vertex of the shape of the part before
//   face <id> [<r,g,b,a>]                        a face of that shape
//   triangle <i> <j> <k>                         a triangle of the face before (vertex indices)
//   pmi <id> <owner node id> <type>              a PMI entity of the owner, after it (type: the
//                                                CAD system's code); its lines below name nodes
//                                                that come before it
//   polyline <x,y,z> <x,y,z> ...                 a line of its display
//   association <part node id> <face|edge> <id>  an entity it is associated with
//   modelview <id> <owner node id>               a PMI model view of the owner, after it
//   camera <perspective|parallel> <position> <up> <direction> <target distance> <window size> <field of view>
//   clip <point> <normal>                        a clipping plane of the view before
//   show <type> <id>                             an entity the view shows: a PMI entity (its type
//                                                and id), or an occurrence (type 0; the ids of the
//                                                instance nodes from the view's owner down, blank
//                                                separated)
//   place <transform id> <instance node id> <16 values>  where the view places that instance
//
// Ids are the file's own; a node id and a PMI id may be the same number.
using System;
using System.Collections.Generic;

/// <summary>Any toolkit entity; its type.</summary>
public struct JtkEntity
{
    public int handle;

    public enum TypeID
    {
        JtkASSEMBLY,
        JtkPART,
        JtkINSTANCE,
        JtkPMIENTITY,
        JtkPMIMODELVIEW
    }
}

/// <summary>The units of a unit hierarchy (an assembly or part).</summary>
public enum JtkUnits
{
    JtkUNKNOWN,
    JtkMICROMETERS,
    JtkMILLIMETERS,
    JtkCENTIMETERS,
    JtkDECIMETERS,
    JtkMETERS,
    JtkKILOMETERS,
    JtkINCHES,
    JtkFEET,
    JtkYARDS,
    JtkMILES,
    JtkMILS
}

/// <summary>A node of the product structure: an assembly, a part or an instance.</summary>
public unsafe struct JtkHierarchy
{
    public int handle;

    private JtkNode Node => (JtkNode)JtkModel.Get(handle);

    /// <summary>
    /// Reads a file in the form above; its root node. Throws IOException or FormatException.
    /// </summary>
    public static JtkHierarchy* Read(string fileName) => (JtkHierarchy*)JtkModel.Read(fileName).Root.Pointer;

    /// <summary>
    /// A new node, of a new file when root is null (the node is its root), else of root's file.
    /// </summary>
    public static JtkHierarchy* Create(JtkEntity.TypeID type, string name, JtkHierarchy* root)
    {
        return (JtkHierarchy*)new JtkNode(root == null ? new JtkModel() : root->Node.Model, type, name).Pointer;
    }

    /// <summary>
    /// Writes the file of this root node; with perPartFiles the shape of each part goes into a
    /// file of its own beside it.
    /// </summary>
    public void Write(string fileName, bool perPartFiles) => Node.Model.Write(fileName, perPartFiles);

    /// <summary>Frees the file of this node and every entity of it.</summary>
    public void Delete() => Node.Model.Delete();

    public JtkEntity.TypeID Type() => Node.Type;

    public int Id() => Node.Id;

    /// <summary>The id of the root node of the node's file.</summary>
    public int RootId() => Node.Model.Root.Id;

    public string Name() => Node.Name;

    public int ChildCount() => Node.Children.Count;

    public JtkHierarchy* Child(int index) => (JtkHierarchy*)Node.Children[index].Pointer;

    public void AddChild(JtkHierarchy* child)
    {
        child->Node.Parent = Node;
        Node.Children.Add(child->Node);
    }

    /// <summary>The node an instance instances.</summary>
    public JtkHierarchy* Original() => Node.Original == null ? null : (JtkHierarchy*)Node.Original.Pointer;

    public void SetOriginal(JtkHierarchy* original) => Node.Original = original->Node;

    /// <summary>The 16 values of the node's transform, or null for none (identity).</summary>
    public double[] Transform() => Node.Transform;

    public void SetTransform(double[] values) => Node.Transform = values;

    /// <summary>The colour as r, g, b, a, or null for none.</summary>
    public float[] Color() => Node.Color;

    public void SetColor(float[] rgba) => Node.Color = rgba;

    /// <summary>The attributes in the order they were added: string, int, double or bool values.</summary>
    public IList<KeyValuePair<string, object>> Attributes() => Node.Attributes;

    public void AddAttribute(string name, object value) => Node.Attributes.Add(new KeyValuePair<string, object>(name, value));

    public int PmiCount() => Node.Pmi.Count;

    public JtkPMIEntity* Pmi(int index) => (JtkPMIEntity*)Node.Pmi[index].Pointer;

    /// <summary>The node of this node's file with that id, or null.</summary>
    public JtkHierarchy* FindNode(int id) => JtkModel.PointerOf<JtkHierarchy>(Node.Model.FindNode(id));
}

/// <summary>An assembly or part: a node with units.</summary>
public unsafe struct JtkUnitHierarchy
{
    public int handle;

    public JtkUnits Units() => ((JtkNode)JtkModel.Get(handle)).Units;

    public void SetUnits(JtkUnits units) => ((JtkNode)JtkModel.Get(handle)).Units = units;
}

/// <summary>
/// A part: its shape (vertices, and faces of triangles), its b-rep, or a file holding them.
/// </summary>
public unsafe struct JtkPart
{
    public int handle;

    private JtkNode Node => (JtkNode)JtkModel.Get(handle);

    public int VertexCount() => Node.Vertices.Count;

    /// <summary>Position and normal: x, y, z, nx, ny, nz.</summary>
    public float[] Vertex(int index) => Node.Vertices[index];

    public int AddVertex(float[] positionAndNormal)
    {
        Node.Vertices.Add(positionAndNormal);
        return Node.Vertices.Count - 1;
    }

    public int FaceCount() => Node.Faces.Count;

    public int FaceId(int face) => Node.Faces[face].Id;

    public float[] FaceColor(int face) => Node.Faces[face].Color;

    /// <summary>The triangles of the face, three vertex indices each.</summary>
    public IList<int[]> Triangles(int face) => Node.Faces[face].Triangles;

    /// <summary>A new face; colour null for none. Its index.</summary>
    public int AddFace(int id, float[] rgba)
    {
        Node.Faces.Add(new JtkFace { Id = id, Color = rgba });
        return Node.Faces.Count - 1;
    }

    public void AddTriangle(int face, int vertex0, int vertex1, int vertex2) => Node.Faces[face].Triangles.Add(new[] { vertex0, vertex1, vertex2 });

    /// <summary>The b-rep bytes, or null.</summary>
    public byte[] Brep() => Node.Brep;

    public void SetBrep(byte[] brep) => Node.Brep = brep;

    /// <summary>The file the part's shape is kept in, or null.</summary>
    public string ExternalFile() => Node.ExternalFile;

    /// <summary>
    /// Reads the shape and b-rep of the part from its file. Throws IOException or FormatException.
    /// </summary>
    public void LoadExternal() => Node.Model.LoadExternal(Node);
}

/// <summary>A PMI entity: an annotation of a unit hierarchy, or (as JtkPMIModelView) a view.</summary>
public unsafe struct JtkPMIEntity
{
    public int handle;

    private JtkPmi Pmi => (JtkPmi)JtkModel.Get(handle);

    /// <summary>A new entity of the type (JtkPMIENTITY or JtkPMIMODELVIEW) owned by the node.</summary>
    public static JtkPMIEntity* Create(JtkEntity.TypeID type, JtkUnitHierarchy* owner)
    {
        var ownerNode = (JtkNode)JtkModel.Get(owner->handle);
        var pmi = new JtkPmi(ownerNode.Model, type, ownerNode);
        ownerNode.Pmi.Add(pmi);
        return (JtkPMIEntity*)pmi.Pointer;
    }

    public JtkEntity.TypeID Type() => Pmi.Type;

    public int Id() => Pmi.Id;

    public JtkUnitHierarchy* Owner() => (JtkUnitHierarchy*)Pmi.Owner.Pointer;

    public string Name() => Pmi.Name;

    public void SetName(string name) => Pmi.Name = name;

    /// <summary>The annotation's type code, the CAD system's own.</summary>
    public int PmiType() => Pmi.PmiType;

    public void SetPmiType(int type) => Pmi.PmiType = type;

    /// <summary>The lines of the display, as points of three values each.</summary>
    public IList<double[]> Polylines() => Pmi.Polylines;

    public void AddPolyline(double[] points) => Pmi.Polylines.Add(points);

    public int AssociationCount() => Pmi.Associations.Count;

    public JtkPart* AssociationPart(int index) => (JtkPart*)Pmi.Associations[index].Part.Pointer;

    /// <summary>True for a face, false for an edge.</summary>
    public bool AssociationIsFace(int index) => Pmi.Associations[index].IsFace;

    public int AssociationId(int index) => Pmi.Associations[index].Id;

    public void AddAssociation(JtkPart* part, bool isFace, int id)
    {
        Pmi.Associations.Add(new JtkAssociation { Part = (JtkNode)JtkModel.Get(part->handle), IsFace = isFace, Id = id });
    }
}

/// <summary>A PMI model view: camera, clipping planes, what it shows and where it places instances.</summary>
public unsafe struct JtkPMIModelView
{
    public int handle;

    private JtkPmi View => (JtkPmi)JtkModel.Get(handle);

    /// <summary>
    /// Parallel projection or not; position, up and direction (three values each); target
    /// distance, window size and field of view. Null for no camera.
    /// </summary>
    public double[] Camera(out bool parallel)
    {
        parallel = View.Parallel;
        return View.Camera;
    }

    public void SetCamera(bool parallel, double[] values)
    {
        View.Parallel = parallel;
        View.Camera = values;
    }

    /// <summary>The clipping planes: a point and a normal, six values each.</summary>
    public IList<double[]> ClippingPlanes() => View.ClippingPlanes;

    public void AddClippingPlane(double[] pointAndNormal) => View.ClippingPlanes.Add(pointAndNormal);

    /// <summary>What the view shows, as type and id (see the file form above).</summary>
    public IList<KeyValuePair<int, string>> Shown() => View.Shown;

    public void AddShown(int type, string id) => View.Shown.Add(new KeyValuePair<int, string>(type, id));

    public int PlacementCount() => View.Placements.Count;

    /// <summary>The id of the placement's transform.</summary>
    public int PlacementTransformId(int index) => View.Placements[index].Item1;

    /// <summary>The instance node the placement places.</summary>
    public JtkHierarchy* PlacementInstance(int index) => (JtkHierarchy*)View.Placements[index].Item2.Pointer;

    /// <summary>The 16 values of the placement's transform.</summary>
    public double[] PlacementTransform(int index) => View.Placements[index].Item3;

    /// <summary>A new placement of the instance node; the id of its transform, new in the file.</summary>
    public int AddPlacement(JtkHierarchy* instance, double[] values)
    {
        var node = (JtkNode)JtkModel.Get(instance->handle);
        View.Placements.Add(Tuple.Create(node.Model.NewId(), node, values));
        return View.Placements[View.Placements.Count - 1].Item1;
    }
}

namespace std
{
    /// <summary>A native string of the toolkit; the wrapper reaches its text through its own helpers.</summary>
    public struct s
    {
        public int handle;
    }

    /// <summary>A native wide string of the toolkit.</summary>
    public struct Block32Bytes05
    {
        public int handle;
    }

    /// <summary>
    /// A native map from int keys to nodes, as the wrapper keeps one (CAD instance id to the JT
    /// instance node).
    /// </summary>
    public unsafe struct Block16Bytes10
    {
        public int handle;

        private Dictionary<int, IntPtr> Map => ((JtkNativeMap)JtkModel.Get(handle)).Entries;

        public static Block16Bytes10* Create() => (Block16Bytes10*)new JtkNativeMap().Pointer;

        public void Set(int key, JtkHierarchy* node) => Map[key] = (IntPtr)node;

        /// <summary>The node for the key, or null.</summary>
        public JtkHierarchy* Get(int key) => Map.TryGetValue(key, out IntPtr node) ? (JtkHierarchy*)node : null;

        public void Delete() => JtkModel.Get(handle).Free();
    }
}
