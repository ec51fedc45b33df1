// Stand-in for the Revit API (Autodesk.Revit.DB elements and document): a model held in memory,
// written from what BelroVio calls. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Furniture = -2000080,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_Views = -2000279,
        OST_RvtLinks = -2001352,
        OST_PipeCurves = -2008044,
    }

    public enum BuiltInParameter { INVALID = -1, MATERIAL_ASSET_PARAM = -1001 }

    public enum BuiltInParameterGroup { INVALID = -1, PG_IDENTITY_DATA, PG_CONSTRAINTS, PG_GEOMETRY, PG_MATERIALS }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    public class Color : IDisposable
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public void Dispose() { }
    }

    public class CategoryNameMap : List<Category> { }

    public class Category
    {
        public Category(int id, string name) { Id = new ElementId(id); Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public Color LineColor { get; set; } = new Color(0, 0, 0);
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        /// <summary>The category's integer id, as Revit gives it.</summary>
        public override int GetHashCode() => Id.IntegerValue;
    }

    public class Definition
    {
        internal Definition(string name, BuiltInParameterGroup group) { Name = name; ParameterGroup = group; }
        public string Name { get; }
        public BuiltInParameterGroup ParameterGroup { get; }
    }

    public class Parameter
    {
        private readonly object m_value;
        internal Parameter(Element element, string name, BuiltInParameterGroup group, object value, BuiltInParameter builtIn)
        {
            Element = element;
            Definition = new Definition(name, group);
            m_value = value;
            BuiltIn = builtIn;
        }
        internal BuiltInParameter BuiltIn { get; }
        public Element Element { get; }
        public Definition Definition { get; }
        public bool HasValue => m_value != null;
        /// <summary>
        /// The storage type is derived from the runtime type of the stored value, so null, a bool
        /// or any other type reports None. Revit takes the storage type from the parameter's
        /// definition, whatever the value.
        /// </summary>
        public StorageType StorageType =>
            m_value is string ? StorageType.String : m_value is int ? StorageType.Integer :
            m_value is double ? StorageType.Double : m_value is ElementId ? StorageType.ElementId : StorageType.None;
        public string AsString() => m_value as string;
        /// <summary>
        /// This formats the raw value with the invariant culture and no unit symbol, so 20.0 gives
        /// "20". Revit formats by the document's unit settings.
        /// </summary>
        public string AsValueString() => m_value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m_value?.ToString();
    }

    public class ParameterSet : List<Parameter> { }

    public class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class Element : IDisposable
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public string Name { get; set; } = string.Empty;
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        /// <summary>The element's geometry; an instance's is in its symbol's space.</summary>
        public GeometryElement Geometry { get; set; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public ElementId GetTypeId() => TypeId;
        /// <summary>
        /// Options are ignored, and the same stored object comes back on every call. Revit builds
        /// the geometry anew from the options' view and detail level.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => Geometry;
        public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => p.BuiltIn == parameterId);

        public Parameter AddParameter(string name, BuiltInParameterGroup group, object value, BuiltInParameter builtIn = BuiltInParameter.INVALID)
        {
            var parameter = new Parameter(this, name, group, value, builtIn);
            Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>The box around the corners and curve ends of its geometry, in model space; null without geometry.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = new List<XYZ>();
            CollectPoints(Geometry, this is Instance instance ? instance.GetTransform() : Transform.Identity, points);
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        private static void CollectPoints(GeometryElement geometry, Transform transform, List<XYZ> points)
        {
            if (geometry == null) return;
            foreach (GeometryObject obj in geometry)
            {
                if (obj is Solid solid) foreach (Face face in solid.Faces) points.AddRange(face.Boundary.Select(transform.OfPoint));
                else if (obj is Curve curve) points.AddRange(new[] { curve.GetEndPoint(0), curve.GetEndPoint(1) }.Select(transform.OfPoint));
                else if (obj is PolyLine polyLine) points.AddRange(polyLine.GetCoordinates().Select(transform.OfPoint));
                else if (obj is Point point) points.Add(transform.OfPoint(point.Coord));
                else if (obj is GeometryInstance instance) CollectPoints(instance.SymbolGeometry, transform.Multiply(instance.Transform), points);
                else if (obj is GeometryElement inner) CollectPoints(inner, transform, points);
            }
        }

        public void Dispose() { }
    }

    public class ElementType : Element { }

    public class FamilySymbol : ElementType { }

    public class Instance : Element
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTransform() => Transform;
    }

    public class FamilyInstance : Instance
    {
        /// <summary>The symbol's geometry, not yet placed by the instance's transform.</summary>
        public GeometryElement GetOriginalGeometry(Options options) => Geometry;
    }

    public class ImportInstance : Instance { }

    public class RevitLinkInstance : Instance
    {
        public Document LinkDocument { get; set; }
        public Document GetLinkDocument() => LinkDocument;
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public class ExternalFileReference
    {
        private readonly string m_path;
        internal ExternalFileReference(string path) { m_path = path; }
        public ModelPath GetAbsolutePath() => new ModelPath(m_path);
    }

    public class CADLinkType : ElementType
    {
        public string Path { get; set; }
        public ExternalFileReference GetExternalFileReference() => new ExternalFileReference(Path);
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }

    public class Group : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();
        public ICollection<ElementId> GetMemberIds() => MemberIds.ToList();
    }

    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }
        public double Width { get; }
        public MaterialFunctionAssignment Function { get; }
        public ElementId MaterialId { get; }
    }

    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> m_layers;
        public CompoundStructure(IList<CompoundStructureLayer> layers) { m_layers = layers.ToList(); }
        public IList<CompoundStructureLayer> GetLayers() => m_layers.ToList();
    }

    public class HostObjAttributes : ElementType
    {
        public CompoundStructure CompoundStructure { get; set; }
        public CompoundStructure GetCompoundStructure() => CompoundStructure;
    }

    public class Material : Element
    {
        public Color Color { get; set; } = new Color(127, 127, 127);
        /// <summary>0 is opaque, 1 is fully transparent.</summary>
        public double Transparency { get; set; }
        public int Shininess { get; set; }
        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        private readonly Visual.Asset m_asset;
        public AppearanceAssetElement(Visual.Asset asset) { m_asset = asset; }
        public Visual.Asset GetRenderingAsset() => m_asset;
    }

    public class MEPSystem : Element { }

    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, DrawingSheet }

    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic }

    public class View : Element
    {
        public ViewType ViewType { get; set; }
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Shading;
        public bool CanBePrinted { get; set; } = true;
    }

    public class View3D : View
    {
        public View3D() { ViewType = ViewType.ThreeD; }
    }

    public class ViewPlan : View
    {
        public ViewPlan() { ViewType = ViewType.FloorPlan; }
        /// <summary>What the view's DWG export holds.</summary>
        public ViewDrawing Drawing { get; set; } = new ViewDrawing();
    }

    public enum DisplayUnitType { DUT_DECIMAL_FEET, DUT_DECIMAL_INCHES, DUT_MILLIMETERS, DUT_CENTIMETERS, DUT_METERS }

    public static class UnitUtils
    {
        /// <summary>Lengths to feet, Revit's internal unit.</summary>
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_DECIMAL_INCHES: return value / 12;
                case DisplayUnitType.DUT_MILLIMETERS: return value / 304.8;
                case DisplayUnitType.DUT_CENTIMETERS: return value / 30.48;
                case DisplayUnitType.DUT_METERS: return value / 0.3048;
                default: return value;
            }
        }
    }

    public class Document
    {
        private readonly List<Element> m_elements = new List<Element>();

        public Document(string title, string pathName)
        {
            Title = title;
            PathName = pathName;
        }

        public string Title { get; }
        public string PathName { get; }
        public View ActiveView { get; set; }
        public Application Application { get; set; } = new Application();

        /// <summary>Puts the element into the document under the next free id.</summary>
        public T Add<T>(T element) where T : Element
        {
            // Ids are 1, 2, 3 in call order, and no transaction is needed. Revit creates elements
            // through its own creation methods inside a transaction and picks their ids itself.
            element.Id = new ElementId(m_elements.Count + 1);
            element.Document = this;
            m_elements.Add(element);
            return element;
        }

        public Element GetElement(ElementId id) => m_elements.FirstOrDefault(e => e.Id == id);

        internal IEnumerable<Element> Elements => m_elements;

        /// <summary>
        /// Writes the plan view's drawing to folder/name.dwg, in the stand-in's text form, and its
        /// plot settings to folder/name.pcp. False when the id is no plan view of this document.
        /// </summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            // Only the first id is read, and only the options' FileVersion is used. Revit exports
            // every view in the collection and applies the options' other settings.
            if (!(GetElement(views.FirstOrDefault()) is ViewPlan view)) return false;
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, name + ".dwg"), view.Drawing.ToText());
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, name + ".pcp"), "version\t" + options.FileVersion + "\n");
            return true;
        }
    }

    public class FilteredElementCollector
    {
        private IEnumerable<Element> m_elements;
        public FilteredElementCollector(Document document) { m_elements = document.Elements; }

        public FilteredElementCollector WhereElementIsNotElementType() { m_elements = m_elements.Where(e => !(e is ElementType)); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { m_elements = m_elements.Where(e => e.Category?.Id.IntegerValue == (int)category); return this; }
        public FilteredElementCollector OfClass(Type type) { m_elements = m_elements.Where(type.IsInstanceOfType); return this; }
        /// <summary>
        /// This returns elements even when no filter was applied. Revit throws when an unfiltered
        /// collector is read.
        /// </summary>
        public IList<Element> ToElements() => m_elements.ToList();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeSegment : Element
    {
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class PipingSystemType : ElementType
    {
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class Pipe : Element
    {
        public MEPSystem MEPSystem { get; set; }
        public PipeSegment PipeSegment { get; set; }
    }
}
