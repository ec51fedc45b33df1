// Stand-in for the Revit API (custom export and DWG export), written from what BelroVio calls.
// Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Walks a document for render export and models a plan view's DWG drawing. CustomExporter
    /// drives an IExportContext through every element, link and family instance, and sends each
    /// solid face as a triangulated PolymeshTopology. Its only state is the last material id it
    /// sent, which is reset to null at each element, so the first face of every element is preceded
    /// by OnMaterial. ViewDrawing turns a drawing's paper bounds, line types, layers and entities
    /// into tab-separated text.
    /// </summary>
    public enum RenderNodeAction { Proceed, Skip }

    public class RenderNode
    {
        public string NodeName { get; protected set; } = string.Empty;
    }

    public class ViewNode : RenderNode { }
    public class FaceNode : RenderNode { }
    public class RPCNode : RenderNode { }
    public class LightNode : RenderNode { }

    public class InstanceNode : RenderNode
    {
        private readonly ElementId m_symbolId;
        private readonly Transform m_transform;
        internal InstanceNode(ElementId symbolId, string name, Transform transform)
        {
            m_symbolId = symbolId;
            m_transform = transform;
            NodeName = name;
        }
        public ElementId GetSymbolId() => m_symbolId;
        public Transform GetTransform() => m_transform;
    }

    public class LinkNode : InstanceNode
    {
        private readonly Document m_document;
        internal LinkNode(ElementId symbolId, string name, Transform transform, Document document) : base(symbolId, name, transform)
        {
            m_document = document;
        }
        public Document GetDocument() => m_document;
    }

    public class MaterialNode : RenderNode
    {
        internal MaterialNode(ElementId materialId, Color color, double transparency, int glossiness)
        {
            MaterialId = materialId;
            Color = color;
            Transparency = transparency;
            Glossiness = glossiness;
        }
        public ElementId MaterialId { get; }
        public Color Color { get; }
        /// <summary>0 is opaque, 1 is fully transparent.</summary>
        public double Transparency { get; }
        public int Glossiness { get; }
    }

    public class PolymeshFacet
    {
        internal PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    /// <summary>One face's triangulation in its instance's space: points, a normal and a UV at each point, and the facets.</summary>
    public class PolymeshTopology
    {
        private readonly IList<XYZ> m_points;
        private readonly IList<UV> m_uvs;
        private readonly IList<XYZ> m_normals;
        private readonly IList<PolymeshFacet> m_facets = new List<PolymeshFacet>();

        internal PolymeshTopology(Face face)
        {
            Mesh mesh = face.Triangulate(1);
            m_uvs = mesh.Vertices.Select(p => face.Project(p)?.UVPoint ?? new UV(0, 0)).ToList();
            m_normals = m_uvs.Select(face.ComputeNormal).ToList();
            m_points = mesh.Vertices.ToList();
            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                MeshTriangle triangle = mesh.get_Triangle(i);
                m_facets.Add(new PolymeshFacet((int)triangle.get_Index(0), (int)triangle.get_Index(1), (int)triangle.get_Index(2)));
            }
        }

        public IList<XYZ> GetPoints() => m_points;
        public IList<UV> GetUVs() => m_uvs;
        public IList<XYZ> GetNormals() => m_normals;
        public IList<PolymeshFacet> GetFacets() => m_facets;
    }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnDaylightPortal(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    /// <summary>
    /// Walks a document the way a render export does: every non-type element with geometry, or a
    /// link, between OnElementBegin and OnElementEnd; a family instance's geometry inside
    /// OnInstanceBegin/OnInstanceEnd in its symbol's space; a link's document between OnLinkBegin
    /// and OnLinkEnd; each solid face as OnPolymesh, after OnMaterial when its material is not the
    /// last one sent for the element.
    /// </summary>
    public class CustomExporter
    {
        private readonly Document m_document;
        private readonly IExportContext m_context;
        private ElementId m_lastMaterialId;

        public CustomExporter(Document document, IExportContext context)
        {
            m_document = document;
            m_context = context;
        }

        public void Export(View view)
        {
            if (!m_context.Start()) return;
            if (m_context.OnViewBegin(new ViewNode()) == RenderNodeAction.Proceed)
                ExportDocument(m_document, new Options { View = view });
            m_context.OnViewEnd(view.Id);
            m_context.Finish();
        }

        private void ExportDocument(Document document, Options options)
        {
            // This stub walks every non-type element of the document and never filters by the
            // view, which only goes into Options. Revit's custom export walks just the elements
            // visible in the exported view.
            foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType().ToElements())
            {
                if (m_context.IsCanceled()) return;
                var link = element as RevitLinkInstance;
                if (link == null && element.get_Geometry(options) == null) continue;
                m_lastMaterialId = null;
                if (m_context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                {
                    if (link != null)
                    {
                        var node = new LinkNode(link.GetTypeId(), link.Name, link.GetTransform(), link.GetLinkDocument());
                        if (m_context.OnLinkBegin(node) == RenderNodeAction.Proceed) ExportDocument(node.GetDocument(), options);
                        m_context.OnLinkEnd(node);
                    }
                    else if (element is FamilyInstance instance)
                    {
                        ExportInstance(document, new InstanceNode(instance.GetTypeId(), instance.Name, instance.GetTransform()), instance.get_Geometry(options));
                    }
                    else ExportGeometry(document, element.get_Geometry(options));
                }
                m_context.OnElementEnd(element.Id);
            }
        }

        private void ExportInstance(Document document, InstanceNode node, GeometryElement geometry)
        {
            if (m_context.OnInstanceBegin(node) == RenderNodeAction.Proceed) ExportGeometry(document, geometry);
            m_context.OnInstanceEnd(node);
        }

        private void ExportGeometry(Document document, GeometryElement geometry)
        {
            foreach (GeometryObject obj in geometry)
            {
                if (obj is GeometryElement inner) ExportGeometry(document, inner);
                else if (obj is GeometryInstance instance)
                    ExportInstance(document, new InstanceNode(ElementId.InvalidElementId, string.Empty, instance.Transform), instance.SymbolGeometry);
                else if (obj is Solid solid)
                {
                    foreach (Face face in solid.Faces)
                    {
                        if (face.MaterialElementId != m_lastMaterialId)
                        {
                            m_lastMaterialId = face.MaterialElementId;
                            var material = document.GetElement(face.MaterialElementId) as Material ?? new Material();
                            m_context.OnMaterial(new MaterialNode(face.MaterialElementId, material.Color, material.Transparency, material.Shininess));
                        }
                        m_context.OnPolymesh(new PolymeshTopology(face));
                    }
                }
            }
        }
    }

    public enum ACADVersion { Default, R2007, R2010, R2013, R2018 }

    public class DWGExportOptions
    {
        public ACADVersion FileVersion { get; set; } = ACADVersion.Default;
    }

    /// <summary>Stand-in only: what a plan view's DWG export holds, written by Document.Export as tab-separated lines.</summary>
    public class ViewDrawing
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public List<DrawingLineType> LineTypes { get; } = new List<DrawingLineType>();
        public List<DrawingLayer> Layers { get; } = new List<DrawingLayer>();
        public List<DrawingEntity> Entities { get; } = new List<DrawingEntity>();

        /// <summary>
        /// Revit's DWG export writes DWG files, but here the drawing is plain text. It has one
        /// "paper" line, then the line types and layers, then each entity followed by its "geo"
        /// lines. Fields are joined by tabs and formatted with the invariant culture, so 1.5 stays
        /// "1.5", bools become "True" or "False", and a null field is empty.
        /// </summary>
        internal string ToText()
        {
            var text = new StringBuilder();
            Line(text, "paper", MinX, MinY, MaxX, MaxY);
            foreach (var t in LineTypes) Line(text, "linetype", t.Name, t.TotalLength, t.Description);
            foreach (var l in Layers)
                Line(text, "layer", l.Name, l.IsEnabled, l.IsZeroLayer, l.IsFrozen, l.IsLocked, l.LineWeight, l.IsPlotEnabled, l.IsFrozenInNewViewport);
            foreach (var e in Entities)
            {
                Line(text, "entity", e.ElementId, e.Type, e.Layer, e.LineType, e.LineWeight, e.MinX, e.MinY, e.MaxX, e.MaxY, e.IsFillValued);
                foreach (var g in e.Geometry) Line(text, "geo", g.Path, g.Fill, g.Stroke);
            }
            return text.ToString();
        }

        private static void Line(StringBuilder text, params object[] fields)
            => text.Append(string.Join("\t", fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)))).Append('\n');
    }

    public class DrawingLineType
    {
        public string Name { get; set; }
        public double TotalLength { get; set; }
        public string Description { get; set; }
    }

    public class DrawingLayer
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsZeroLayer { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public int LineWeight { get; set; }
        public bool IsPlotEnabled { get; set; } = true;
        public bool IsFrozenInNewViewport { get; set; }
    }

    /// <summary>One drawn entity of an element: its bounds and its paths, each with a fill and a stroke.</summary>
    public class DrawingEntity
    {
        public ElementId ElementId { get; set; }
        public string Type { get; set; }
        public string Layer { get; set; }
        public string LineType { get; set; }
        public int LineWeight { get; set; }
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public bool IsFillValued { get; set; }
        public List<DrawingPath> Geometry { get; } = new List<DrawingPath>();
    }

    public class DrawingPath
    {
        public string Path { get; set; }
        public string Fill { get; set; } = string.Empty;
        public string Stroke { get; set; }
    }
}
