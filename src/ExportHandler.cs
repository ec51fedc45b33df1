/*
 * Collects geometry, placement matrices and material keys for each exported Revit element into a
 * RevitElement, driven by a caller that invokes element, instance, material and mesh callbacks in
 * export order. OnElementBegin creates the RevitElement and resets the current material,
 * OnMaterial sets the material index stamped on later faces, and OnElementEnd writes the element
 * matrix. Two transform stacks are shared across calls: first-level instance transforms become the
 * element matrix, while deeper ones are multiplied together and baked into mesh points and
 * normals. Begin and end callbacks must pair up so each push is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelroVio
{
    internal class ExportHandler
    {
        #region Property

        /// <summary>
        /// Compared against Category.GetHashCode() in OnElementBegin and OnElementEnd; elements
        /// with no category use 0 and so never match.
        /// </summary>
        private const int ignoredCategoryId = (int)BuiltInCategory.OST_RvtLinks;

        private Document m_docExporter;  // The Revit Document..
        public Autodesk.Revit.DB.Document doc
        {
            get { return m_docExporter; }
            set { m_docExporter = value; }
        }
        /// <summary>
        /// Current material index, stamped on every face _OnPolymesh adds; OnElementBegin resets it
        /// to -1 and _OnMaterial replaces it with the index from RevitElement.AddMaterialName.
        /// </summary>
        private int m_materialIndex = 0;
        #endregion Property

        #region Constructor

        /// <summary>
        /// Top of stack is the transform of the current first-level instance; the bottom identity
        /// is what OnElementEnd reports, after the link's placement, when the element is not inside
        /// an instance.
        /// </summary>
        private Stack<Autodesk.Revit.DB.Transform> m_transformStack = null;
        /// <summary>
        /// Holds the product of instance transforms below the first level; its top is applied
        /// straight to mesh points in OnPolymesh.
        /// </summary>
        private Stack<Autodesk.Revit.DB.Transform> m_instanceTransformStack = null;
        /// <summary>
        /// Constructs an instance of ExportHandler
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        public ExportHandler(Document doc)
        {
            m_docExporter = doc;
            // 这两个量向量数组中最少有一个单位阵
            m_transformStack = new Stack<Autodesk.Revit.DB.Transform>(3);
            // The capacity of 3 only presizes the stack; deeper nesting still grows it.
            m_transformStack.Push(Autodesk.Revit.DB.Transform.Identity);
            m_instanceTransformStack = new Stack<Autodesk.Revit.DB.Transform>(3);
            m_instanceTransformStack.Push(Autodesk.Revit.DB.Transform.Identity);
        }

        #endregion Constructor

        #region ExporterIF methods implementation

        /// <summary>
        /// Returns Skip only for elements ExportMonitor rejects; the ignored category still returns
        /// Proceed but leaves revitElement null, so callers must not add geometry to it.
        /// </summary>
        public Autodesk.Revit.DB.RenderNodeAction OnElementBegin(Autodesk.Revit.DB.Element element, out RevitElement revitElement, bool checkElement = true)
        {
            //输出信息
            ExportMonitor.BeginElement();

            revitElement = null;
            if (checkElement && (!ExportMonitor.IsNeedExport(element)))
                return RenderNodeAction.Skip;
            // With checkElement false the ExportMonitor filter is bypassed, but the
            // ignored-category check still runs.
            int categoryId = (element.Category==null)?0:element.Category.GetHashCode();
            
            if (categoryId == ignoredCategoryId)
                return RenderNodeAction.Proceed;

            // Resetting the material index means faces added before any OnMaterial call carry -1.
            revitElement = new RevitElement();
            revitElement.InitElementInfo(ExportUtility.GetElementProperties(doc, element, true));
            m_materialIndex = -1;  // 材质序号
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// The same filter as OnElementBegin must be applied here, otherwise revitElement may be
        /// null for the ignored category.
        /// </summary>
        public bool OnElementEnd(Autodesk.Revit.DB.Element element, ref RevitElement revitElement, bool checkElement = true)
        {
            if (checkElement && (!ExportMonitor.IsNeedExport(element)))
                return false;
            int categoryId = (element.Category == null) ? 0 : element.Category.GetHashCode();
            
            if (categoryId == ignoredCategoryId)
                return false;

            // A linked element is placed by its link's transform as well.
            Transform currTransform = ExportMonitor.LinkTransform.Multiply(m_transformStack.Peek());
            // The matrix is stored under the same keys ConvertTransform uses, and the result of
            // Add is not checked here.
            revitElement.ElementInfo.Add("LANBERENSolnotec", "LANBERENSolnotec_ElementMatrix", ExportUtility.GetMatrixAsString(ref currTransform));

            return true;
        }
        
        public Autodesk.Revit.DB.RenderNodeAction OnInstanceBegin(EleInstanceNode node)
        {
            //输出信息
            ExportMonitor.BeginInstance();
            // A level of 1 pushes the raw transform; deeper levels push the parent's accumulated
            // transform times this one, e.g. a level-2 instance B pushes B and its level-3 child C
            // pushes B·C, so the level-1 transform never enters m_instanceTransformStack.
            if (ExportMonitor.InstanceLevelInElement == 1)
                m_transformStack.Push(node.transform);
            else
                m_instanceTransformStack.Push(m_instanceTransformStack.Peek().Multiply(node.transform));
            
            return RenderNodeAction.Proceed;
        }

        public void OnInstanceEnd(EleInstanceNode node, ref RevitElement revitElement)
        {
            if (ExportMonitor.InstanceLevelInElement == 1)
            {
                // The first-level matrix is recorded only when ExportMonitor reports mesh data for
                // the element; the stack is popped either way so pushes and pops stay balanced.
                if (ExportMonitor.ElementHasMesh)
                {
                    Transform currTransform = ExportMonitor.LinkTransform.Multiply(m_transformStack.Peek());
                    ConvertTransform(currTransform, ref revitElement);
                }
                m_transformStack.Pop();
            }
            else
            {
                m_instanceTransformStack.Pop();
            }

            //确实是该elementID导出工作全部完成。
            ExportMonitor.EndInstance();
        }

        public void OnMaterial(MaterialNode node, ref RevitElement revitElement)
        {
            _OnMaterial(node.MaterialId, node.Transparency, node.Color, node.Glossiness, ref revitElement);
        }
        
        public void OnMaterial(Material material, ref RevitElement revitElement)
        {
            if ( material == null)
            {
                // Every null material ends up with the same key: colorInt -1, transparency
                // inverted to 1.0, and the invalid id.
                _OnMaterial(ElementId.InvalidElementId, 0, null, 0, ref revitElement);
            }
            else
            {
                _OnMaterial(material.Id, material.Transparency
                   , material.Color, 1, ref revitElement);
            }
        }
        #endregion ExporterIF methods implementation

        #region Tools

        private Transform ConvertTransform(Transform transform, ref RevitElement revitElement)
        {
            string strValue = ExportUtility.GetMatrixAsString(ref transform);
            // A false result from Add is treated as the key already existing; the stored matrix is
            // read back, and only a differing value is reported to ExportMonitor.
            if (!revitElement.ElementInfo.Add("LANBERENSolnotec", "LANBERENSolnotec_ElementMatrix", strValue))
            {
                string strOldvalue = string.Empty;
                revitElement.ElementInfo.Get("LANBERENSolnotec", "LANBERENSolnotec_ElementMatrix", ref strOldvalue);
                if(!strOldvalue.Equals(strValue))
                {
                    ExportMonitor.AddAdditionInfo("矩阵重复", "发现变换矩阵重复并且新旧矩阵不相同。");
                }
            }
            return transform;
        }

        /// <summary>
        /// 输出模型信息
        /// </summary>
        /// <param name="pts"></param>
        /// <param name="listFacet"></param>
        private void _OnPolymesh(IList<XYZ> pts, IList<UV> uvs, IList<XYZ> listNormals, IList<TriangleFaceNode> listFacet, ref RevitElement revitElement)
        {
            // Facet indices are local to this mesh's points, so they are offset by the points
            // already stored, e.g. with 8 existing points facet (0,1,2) becomes (8,9,10).
            int startIndex = revitElement.Points.Count();
            foreach (XYZ v in pts)
                revitElement.AddPoint(v);

            foreach( XYZ normal in listNormals )
                revitElement.AddNormal(normal);

            foreach (UV uv in uvs)
                revitElement.AddUV(uv);

            foreach (TriangleFaceNode t in listFacet)
            {
                int V1 = startIndex + t.V1;
                int V2 = startIndex + t.V2;
                int V3 = startIndex + t.V3;
                // Faces take the material index current when the mesh arrives, so OnMaterial must
                // come before the meshes it applies to.
                revitElement.AddFace(new RevitElement.Face(V1, V2, V3, this.m_materialIndex));
            }
            //输出信息
            ExportMonitor.IncFaceNum();
            ExportMonitor.IncMeshNum(listFacet.Count);
        }

        public void OnPolymesh(PolymeshTopology polymesh, ref RevitElement revitElement)
        {
            IList<XYZ> points = polymesh.GetPoints().ToList();
            IList<UV> uvs = polymesh.GetUVs();
            IList<XYZ> normals = polymesh.GetNormals().ToList();
            IList<TriangleFaceNode> faceIndexs = new List<TriangleFaceNode>();
            foreach (PolymeshFacet f in polymesh.GetFacets())
                faceIndexs.Add(new TriangleFaceNode(f.V1, f.V2, f.V3));
            // Only nested instances are baked into geometry, since first-level placement goes into
            // the element matrix. Points use OfPoint, which includes translation; normals use
            // OfVector, which does not; UVs are left unchanged.
            if (ExportMonitor.InstanceLevelInElement > 1)
            {
                points = points.Select(p => m_instanceTransformStack.Peek().OfPoint(p)).ToList();
                normals = normals.Select(p => m_instanceTransformStack.Peek().OfVector(p)).ToList();
            }
            this._OnPolymesh(points, uvs, normals, faceIndexs, ref revitElement);
        }

        /// <summary>
        /// Uses the given geometry as is, with no nested-instance transform.
        /// </summary>
        public void OnPolymesh(IList<XYZ> pts, IList<UV> uvs, IList<XYZ> listNormals, IList<TriangleFaceNode> listFacet, ref RevitElement revitElement)
        {
            _OnPolymesh(pts, uvs, listNormals, listFacet, ref revitElement);
        }

        /// <summary>
        /// 获取实际的材质数据
        /// </summary>
        /// <param name="MaterialId"></param>
        /// <param name="dTransparency"></param>
        /// <param name="iGlossiness"></param>
        public void _OnMaterial(ElementId MaterialId, double dTransparency, Autodesk.Revit.DB.Color color, int iGlossiness, ref RevitElement revitElement)
        {
            // 透明度
            dTransparency = 1.0 - dTransparency;

            // 转换颜色
            int colorInt = (color == null) ? -1 : ExportUtility.ColorToInt(color);
            // 获取系列号
            string strIndex = string.Format("{0}_{1}_{2}", colorInt, ExportUtility.RealString(dTransparency), MaterialId.ToString());
            // Transparency has already been inverted, e.g. 0.25 becomes 0.75, and the key joins
            // color, that value and the material id. A lookup result of -1 means the key is new,
            // so an entry is built and added to DataCenter.materials.
            if (-1 == (m_materialIndex = DataCenter.materials.MaterialIndex(strIndex)))
            {
                MaterialInfoCollector matInfoCollector = new MaterialInfoCollector(m_docExporter, MaterialId, strIndex);
                matInfoCollector.AddMaterialId(ExportUtility.GetMaterialId(MaterialId));
                // Surface color is stored only outside the realistic visual style and when a color
                // exists.
                if (!ExportMonitor.IsRealisticVisualStyle && color != null)
                    matInfoCollector.AddSurfaceColor(color);
                matInfoCollector.AddTransparency(dTransparency);

                // 材质序号
                DataCenter.materials.Add(matInfoCollector.Get());
            }
            // In both cases the global lookup result is replaced by the element-local index
            // returned by AddMaterialName.
            m_materialIndex = revitElement.AddMaterialName(strIndex);
        }
        #endregion Tools

        public void OnFinish()
        {
        }
    }

    /// <summary>
    /// Three vertex indices of a triangle, relative to the point list of the mesh they came from.
    /// </summary>
    public sealed class TriangleFaceNode
    {
        internal TriangleFaceNode(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }
        public int V1 { get; private set; }
        public int V2 { get; private set; }
        public int V3 { get; private set; }
    }

    public sealed class EleInstanceNode
    {
        internal EleInstanceNode(ElementId symbolId, string name, Transform transform)
        {
            this.symbolId = symbolId;
            this.name = name;
            this.transform = transform;
        }
        public ElementId symbolId { get; private set; }
        public string name { get; private set; }
        public Transform transform { get; private set; }
    }
}
