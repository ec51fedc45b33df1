/*
 * Collects the non-type elements of each listed category from the handler's current document,
 * reads their geometry through the API and replays it to ExportHandler as element, instance,
 * material and polymesh calls. Export handles one element at a time. A RevitElement is pushed on a
 * stack at element begin, and the material and mesh steps peek at it to add data. Element end pops
 * it and, when the handler and ExportMonitor agree, stores it in DataCenter. Start must run first,
 * since it fills the element list and the geometry options the later steps read.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Element = Autodesk.Revit.DB.Element;
using Instance = Autodesk.Revit.DB.Instance;
using Material = Autodesk.Revit.DB.Material;

namespace BelroVio
{
    /// <summary>
    /// Exports categories listed in ExportMonitor.lstElementAdditionExport by reading each element's
    /// geometry directly. It repeats the begin/instance/material/polymesh/end call sequence of the
    /// render-based context, so ExportHandler sees the same event order from both paths.
    /// </summary>
    class ExportAddition
    {
        /// <summary>
        /// Shared with the render context; its doc field sets which document Start collects from
        /// and where materials are looked up.
        /// </summary>
        private ExportHandler m_exportHandler;
        /// <summary>
        /// Data of the element being exported: pushed in OnElementBegin, popped in OnElementEnd and
        /// peeked by the steps in between.
        /// </summary>
        private Stack<RevitElement> m_StackRevitElement;
        private IList<Element> m_FoundElements;
        /// <summary>
        /// Built in Start and reused for every geometry read in this pass.
        /// </summary>
        private Options m_expOpt;

        public ExportAddition(Document doc, ExportHandler exportHandler)
        {
            m_exportHandler = exportHandler;
            // Points the shared handler at the document being walked; for a link this is the linked
            // document.
            m_exportHandler.doc = doc;
            m_StackRevitElement = new Stack<RevitElement>();
            m_FoundElements = new List<Element>();
        }

        /// <summary>
        /// Each element gets a begin and an end call even when the handler does not return Proceed,
        /// so every push is matched by a pop. Only FamilyInstance elements are wrapped in instance
        /// begin/end, and here the node carries the element's own id, where the render path passes
        /// the symbol id.
        /// </summary>
        public void Export()
        {
            Start();
            EleInstanceNode instanceNode = null;
            foreach (Element ele in m_FoundElements)
            {
                bool bIsInstance = (ele is FamilyInstance);
                IsCanceled();
                RenderNodeAction elementBegin = OnElementBegin(ele);
                if (elementBegin == RenderNodeAction.Proceed)
                {
                    if (bIsInstance)
                    {
                        Instance ei = ele as Instance;
                        instanceNode = new EleInstanceNode(ei.Id, ei.Name, ei.GetTransform());
                        OnInstanceBegin(instanceNode);
                    }
                    OnMaterialAndPolymesh(ele, bIsInstance);
                    if (bIsInstance)
                    {
                        OnInstanceEnd(instanceNode);
                        instanceNode = null;
                    }
                }
                OnElementEnd(ele);
            }
            Finish();
        }

        private bool Start()
        {
            foreach (BuiltInCategory builtInCategory in ExportMonitor.lstElementAdditionExport)
            {
                IList<Element> _eles = new FilteredElementCollector(m_exportHandler.doc).WhereElementIsNotElementType().OfCategory(builtInCategory).ToElements();
                foreach (Element ele in _eles)
                {
                    // Rooms that ExportUtility reports as unplaced are skipped; other categories
                    // keep every element the collector returns.
                    if (builtInCategory == BuiltInCategory.OST_Rooms)
                    {
                        if (ExportUtility.IsRoomUnPlaced(ele as Room))
                            continue;
                    }
                    m_FoundElements.Add(ele);
                }
            }
            // Hidden geometry is not returned, and references are computed on what is returned.
            m_expOpt = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = false
            };
            // With an active view, geometry is read as shown in that view; otherwise the options
            // carry no view.
            if (m_exportHandler.doc.ActiveView != null) m_expOpt.View = m_exportHandler.doc.ActiveView;
            return true;
        }

        private void Finish()
        {
            m_exportHandler.OnFinish();
        }

        private bool IsCanceled()
        {
            return false;
        }

        /// <summary>
        /// false marks the additional path, against true in ExportContext. eleData is pushed
        /// whatever action comes back, because Export still calls OnElementEnd.
        /// </summary>
        private RenderNodeAction OnElementBegin(Element ele)
        {
            RenderNodeAction renderNodeAction = m_exportHandler.OnElementBegin(ele, out var eleData, false);
            m_StackRevitElement.Push(eleData);
            return renderNodeAction;
        }

        /// <summary>
        /// The pop comes before any check, so the stack shrinks even when the handler rejects the
        /// element. Storing takes two steps: geometries.Add returns an id that components.Add links
        /// to the same element data.
        /// </summary>
        private void OnElementEnd(Element ele)
        {
            RevitElement eleData = m_StackRevitElement.Pop();
            if (!m_exportHandler.OnElementEnd(ele, ref eleData, false))
                return;
            if (ExportMonitor.EndElement())
            {
                int id = DataCenter.geometries.Add(eleData);
                DataCenter.components.Add(eleData, id);
            }
        }

        private RenderNodeAction OnInstanceBegin(EleInstanceNode node)
        {
            return m_exportHandler.OnInstanceBegin(node);
        }

        private void OnInstanceEnd(EleInstanceNode node)
        {
            RevitElement eleData = m_StackRevitElement.Peek();
            m_exportHandler.OnInstanceEnd(node, ref eleData);
        }

        /// <summary>
        /// Family instances first try GetOriginalGeometry, which gives the family's unjoined
        /// geometry without the instance transform; the surrounding instance node carries that
        /// transform. If it throws or gives null, and for all other elements, get_Geometry with the
        /// stored options is used. When both fail, geometry stays null, which ParseGeoObject treats
        /// as empty.
        /// </summary>
        private void OnMaterialAndPolymesh(Element ele, bool IsInstance)
        {
            RevitElement eleData = m_StackRevitElement.Peek();
            GeometryElement geometry = null;
            try
            {
                if (IsInstance)
                {
                    geometry = (ele as FamilyInstance).GetOriginalGeometry(m_expOpt);
                }
            }
            catch (System.Exception)
            {
                geometry = null;
            }
            if (geometry == null)
            {
                try
                {
                    geometry = ele.get_Geometry(m_expOpt);
                }
                catch (System.Exception)
                {
                    geometry = null;
                }
            }
            List<GeometryObject> lstGeoObject = new List<GeometryObject>();
            ParseGeoObject(geometry, ref lstGeoObject);
            // The element then gets no material or mesh calls, though its begin and end still run.
            if (lstGeoObject.Count == 0)
                return;
            // Computed once per element and used only for faces without a material of their own.
            // For non-pipe elements it is null, so such faces are sent with a null material.
            Material material = ParseElementMaterial(m_exportHandler.doc, ele);
            foreach (GeometryObject geoObj in lstGeoObject)
            {
                if (geoObj.GetType().Equals(typeof(Solid)))
                {
                    Solid solid = geoObj as Solid;
                    var faces = solid.Faces;
                    var facesEnumerator = faces.GetEnumerator();
                    while (facesEnumerator.MoveNext())
                    {
                        Face face = (Face) facesEnumerator.Current;
                        Material mat = null;
                        // The face's own material wins. An invalid id, or an id that is not a
                        // Material, falls back to the element material.
                        if (face.MaterialElementId != ElementId.InvalidElementId)
                            mat = m_exportHandler.doc.GetElement(face.MaterialElementId) as Material;
                        if (mat == null)
                            mat = material;
                        // Each face sends an OnMaterial call followed by an OnPolymesh call, the
                        // same order the render context produces.
                        OnMaterial(mat);
                        OnPolymesh(face, ref eleData);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens nested geometry elements and instances into a list of non-empty solids. An
        /// instance's geometry is taken placed by its transform, so nested components keep their
        /// positions.
        /// </summary>
        private static void ParseGeoObject(GeometryElement geometryElement, ref List<GeometryObject> geometryObjects)
        {
            if (geometryElement == null)
                return;
            var geoObjEnumerator = geometryElement.GetEnumerator();
            while (geoObjEnumerator.MoveNext())
            {
                if (geoObjEnumerator.Current is GeometryElement)
                {
                    ParseGeoObject(geoObjEnumerator.Current as GeometryElement, ref geometryObjects);
                }
                else if (geoObjEnumerator.Current is GeometryInstance)
                {
                    ParseGeoObject((geoObjEnumerator.Current as GeometryInstance).GetInstanceGeometry(), ref geometryObjects);
                }
                else if (geoObjEnumerator.Current is Solid)
                {
                    var solid = geoObjEnumerator.Current as Solid;
                    // Solids with no edges or no faces are dropped. Curves, points and other
                    // object kinds match no branch and are skipped.
                    if (solid.Edges.Size == 0 || solid.Faces.Size == 0)
                    {
                        continue;
                    }
                    geometryObjects.Add(geoObjEnumerator.Current);
                }
            }
        }
        
        /// <summary>
        /// Only pipes get an element-level material: the piping system type's material first, then
        /// the pipe segment's material if that gave none. Every other category returns null.
        /// </summary>
        private static Material ParseElementMaterial(Document doc, Element ele)
        {
            Material material = null;
            BuiltInCategory builtInCategory = (BuiltInCategory) ele.Category.GetHashCode();

            switch (builtInCategory)
            {
                case BuiltInCategory.OST_PipeCurves:
                {
                    Pipe pipe = ele as Pipe;
                    if (pipe.MEPSystem != null)
                    {
                        ElementId elementId = pipe.MEPSystem.GetTypeId();
                        if (doc.GetElement(elementId) is PipingSystemType pst)
                        {
                            material = doc.GetElement(pst.MaterialId) as Material;
                        }
                    }
                    if (material == null)
                    {
                        ElementId assetId = pipe.PipeSegment.MaterialId;
                        material = doc.GetElement(assetId) as Material;
                    }
                    break;
                }
            }
            return material;
        }

        private void OnMaterial(Material material)
        {
            RevitElement eleData = m_StackRevitElement.Peek();
            m_exportHandler.OnMaterial(material, ref eleData);
        }
        
        /// <summary>
        /// Triangulate(0.5) picks a middle level of detail between coarsest (0) and finest (1).
        /// Vertices are kept once per mesh index, because adjacent triangles share them.
        /// </summary>
        private void OnPolymesh(Face face, ref RevitElement eleData)
        {
            IList<XYZ> pnts = new List<XYZ>();
            IList<UV> uvs = new List<UV>();
            IList<XYZ> normalList = new List<XYZ>();
            IList<TriangleFaceNode> faceIndices = new List<TriangleFaceNode>();
            var triMesh = face.Triangulate(0.5);
            var dic = new Dictionary<int, XYZ>();
         
            for (int j = 0; j < triMesh.NumTriangles; j++)
            {
                var tri = triMesh.get_Triangle(j);
                var p1 = tri.get_Vertex(0);
                var p2 = tri.get_Vertex(1);
                var p3 = tri.get_Vertex(2);
            
                int iIndex1 = (int)(tri.get_Index(0));
                int iIndex2 = (int)(tri.get_Index(1));
                int iIndex3 = (int)(tri.get_Index(2));
                if (!dic.ContainsKey(iIndex1))
                {
                    dic.Add(iIndex1, p1);
                }
                if (!dic.ContainsKey(iIndex2))
                {
                    dic.Add(iIndex2, p2);
                }
                if (!dic.ContainsKey(iIndex3))
                {
                    dic.Add(iIndex3, p3);
                }
                faceIndices.Add(new TriangleFaceNode(iIndex1, iIndex2, iIndex3));
            }

            // point list
            var dicOrder = dic.OrderBy(m => m.Key);
            // Sorting by index makes pnts[k] the vertex with the k-th smallest index, so the
            // indices in faceIndices address pnts directly when they run from 0 without gaps. Each
            // point is projected back onto the face for its UV. A failed projection adds (0, 0),
            // so uvs stays the same length as pnts.
            using (var dicOrderEnumerator = dicOrder.GetEnumerator())
            {
                while (dicOrderEnumerator.MoveNext())
                {
                    pnts.Add(dicOrderEnumerator.Current.Value);
                    var uv = face.Project(dicOrderEnumerator.Current.Value);
                    if (uv != null)
                    {
                        uvs.Add(uv.UVPoint);
                    }
                    else
                    {
                        uvs.Add(new UV(0, 0));
                    }
                }
            }
            
            // A planar face sends one normal for the whole face. A curved face sends one normal
            // per triangle, in faceIndices order, not one per vertex.
            if (face.GetType().Equals(typeof(PlanarFace)))
            {
                PlanarFace pf = face as PlanarFace;
                normalList.Add(pf.FaceNormal);
            }
            else
            {
                foreach (var triFaceIndice in faceIndices)
                {
                    XYZ normal = GetNormal(pnts[triFaceIndice.V1], pnts[triFaceIndice.V2], pnts[triFaceIndice.V3]);
                    normalList.Add(normal);
                }
            }
            m_exportHandler.OnPolymesh(pnts, uvs, normalList, faceIndices, ref eleData);
        }

        /// <summary>
        /// Normalized cross product of the two edges from p1, so the direction follows the winding.
        /// Example: p1 (0,0,0), p2 (1,0,0) and p3 (0,1,0) give u (1,0,0), v (0,1,0) and the normal
        /// (0,0,1).
        /// </summary>
        private static XYZ GetNormal(XYZ p1, XYZ p2, XYZ p3)
        {
            XYZ u = p2 - p1;
            XYZ v = p3 - p1;
            return u.CrossProduct(v).Normalize();
        }
    }
}
