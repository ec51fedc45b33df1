using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelroVio
{
    /// <summary>
    /// One element's export data: its attributes, its mesh (points, normals, UVs and triangles)
    /// and the names of the material slots its triangles point at.
    /// </summary>
    public class RevitElement : IDisposable
    {
        /// <summary>
        /// A triangle: three indices into Points and the element-local material slot.
        /// </summary>
        public class Face
        {
            public Face(int v1, int v2, int v3, int material)
            {
                V1 = v1;
                V2 = v2;
                V3 = v3;
                VMaterial = material;
            }
            public int V1 { get; private set; }
            public int V2 { get; private set; }
            public int V3 { get; private set; }
            public int VMaterial { get; private set; }
        }

        public ElementAttributes ElementInfo { get; private set; }
        public List<XYZ> Points { get; private set; } = new List<XYZ>();
        public List<XYZ> Normals { get; private set; } = new List<XYZ>();
        public List<UV> UVs { get; private set; } = new List<UV>();
        public List<Face> Faces { get; private set; } = new List<Face>();
        public List<string> MaterialNames { get; private set; } = new List<string>();

        public void InitElementInfo(ElementAttributes elementInfo)
        {
            ElementInfo = elementInfo;
        }

        public void AddPoint(XYZ point) { Points.Add(point); }
        public void AddNormal(XYZ normal) { Normals.Add(normal); }
        public void AddUV(UV uv) { UVs.Add(uv); }
        public void AddFace(Face face) { Faces.Add(face); }

        /// <summary>
        /// Returns the slot of the material name, adding it the first time it comes.
        /// </summary>
        public int AddMaterialName(string strName)
        {
            int index = MaterialNames.IndexOf(strName);
            if (index == -1)
            {
                MaterialNames.Add(strName);
                index = MaterialNames.Count - 1;
            }
            return index;
        }

        public void Dispose()
        {
            Points.Clear();
            Normals.Clear();
            UVs.Clear();
            Faces.Clear();
            MaterialNames.Clear();
        }
    }
}
