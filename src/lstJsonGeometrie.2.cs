/*
 * Deduplicates and batches triangle-mesh geometry for export. Add builds a _jsonElementGeometrie
 * from an element, reuses an equal mesh already in the current batch, and returns a global index
 * that encodes the batch number. When the batch reaches MaxGeometrySize, Add calls FlushData.
 * FlushData writes geometrie-N.json into ConfigString.GeometrieDir with each mesh keyed by that
 * same global index, then clears the batch and advances N. lstJsonComponents.Add accepts such an
 * index and writes it as a component's guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    public class lstJsonGeometrie : IDisposable
    {
        /// <summary>
        /// One element's mesh stored as flat arrays: three coordinates per vertex and per normal,
        /// two values per UV, three vertex indices per triangle, and one material index per
        /// triangle.
        /// </summary>
        protected class _jsonElementGeometrie : IEquatable<_jsonElementGeometrie>, IDisposable
        {
            [DataMember(Name = "positions")]
            public List<double> vertices;
            [DataMember(Name = "uv")]
            public List<double> UVs;
            [DataMember(Name = "normals")]
            public List<double> normals;
            [DataMember(Name = "indices")]
            public List<int> faces;
            [DataMember(Name = "materialIndices")]
            public List<int> material;

            /// <summary>
            /// Compares contents in the order faces, vertices, normals, UVs, materials, stopping at
            /// the first difference. List.LastIndexOf in Add reaches this through EqualityComparer,
            /// so two separate objects with identical meshes match.
            /// </summary>
            public bool Equals(_jsonElementGeometrie other)
            {
                if (!faces.SequenceEqual(other.faces))
                    return false;
                if (!vertices.SequenceEqual(other.vertices))
                    return false;
                if (!normals.SequenceEqual(other.normals))
                    return false;
                if (!UVs.SequenceEqual(other.UVs))
                    return false;
                if (!material.SequenceEqual(other.material))
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                return (faces.GetHashCode()) ^ (vertices.GetHashCode()) ^ (normals.GetHashCode()) ^ (UVs.GetHashCode()) ^ (material.GetHashCode());
            }    

            public _jsonElementGeometrie(RevitElement eleData)
            {
                // Positions are converted from feet to millimetres one coordinate at a time. A
                // point (1, 0, 0) yields Feet2mm(1), Feet2mm(0), Feet2mm(0).
                vertices = new List<double>();
                foreach(var pt in eleData.Points)
                {
                    vertices.Add(ExportUtility.Feet2mm(pt.X));
                    vertices.Add(ExportUtility.Feet2mm(pt.Y));
                    vertices.Add(ExportUtility.Feet2mm(pt.Z));
                }

                normals = new List<double>();
                foreach (var nor in eleData.Normals)
                {
                    // Normals are unit vectors, so they are not scaled like positions.
                    normals.Add(nor.X);
                    normals.Add(nor.Y);
                    normals.Add(nor.Z);
                }

                UVs = new List<double>();
                foreach (var uv in eleData.UVs)
                {
                    UVs.Add(uv.U);
                    UVs.Add(uv.V);
                }

                faces = new List<int>();
                material = new List<int>();
                // Each face adds three indices to faces and one entry to material, so
                // material.Count is always faces.Count / 3.
                foreach(var face in eleData.Faces)
                {
                    faces.Add(face.V1);
                    faces.Add(face.V2);
                    faces.Add(face.V3);

                    material.Add(face.VMaterial);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The lists are emptied and released, so a disposed instance can no longer be
                // compared or serialised.
                if (disposing)
                {
                    vertices.Clear();
                    vertices.TrimExcess();
                    vertices = null;

                    UVs.Clear();
                    UVs.TrimExcess();
                    UVs = null;

                    normals.Clear();
                    normals.TrimExcess();
                    normals = null;

                    faces.Clear();
                    faces.TrimExcess();
                    faces = null;

                    material.Clear();
                    material.TrimExcess();
                    material = null;

                }
            }

            ~_jsonElementGeometrie()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// Batch size, and also the stride between a batch number and its global indices.
        /// </summary>
        private const int MaxGeometrySize = 1000;
        /// <summary>
        /// Holds the meshes of the current unwritten batch; it is pre-sized so it does not grow
        /// while filling.
        /// </summary>
        private static List<_jsonElementGeometrie> geometries = new List<_jsonElementGeometrie>(MaxGeometrySize + 1);
        private static int JsonFileNum = 1;

        private lstJsonGeometrie()
        {
        }

        public static int Add(RevitElement eleData)
        {
            _jsonElementGeometrie jObjEntir = new _jsonElementGeometrie(eleData);
            int index = -1;
            // The search covers only the current batch. A mesh equal to one already flushed is
            // stored again under a new index. The search is linear, so each Add can cost up to 999
            // Equals calls.
            if ((index = geometries.LastIndexOf(jObjEntir)) == -1)
            {
                geometries.Add(jObjEntir);
                index = geometries.Count - 1;
            }
            // Converts the local position to a global one. In batch 3 (JsonFileNum 3), local index
            // 5 becomes 5 + 2 × 1000 = 2005.
            if (index != -1)
                index += (JsonFileNum - 1) * MaxGeometrySize;
            // The index is computed before the flush, while JsonFileNum still names the batch the
            // mesh is written into. Flushing first would shift the returned index by 1000.
            if (geometries.Count >= MaxGeometrySize)
                FlushData();
            return index;
        }

        public static bool FlushData()
        {
            JObject json = new JObject();
            // Keys start at this batch's first global index, matching what Add returned. Batch 2
            // writes keys 1000, 1001 and so on.
            int jIndex = (JsonFileNum - 1) * MaxGeometrySize;
            for (int i = 0; i < geometries.Count; i++)
            {
                JObject property = new JObject();
                RevitElement2JsonObject(geometries[i], ref property);
                json.Add((jIndex++).ToString(), property);
            }
            JObject retJson = new JObject();
            retJson.Add("geometries", json);

            string filename = Path.Combine(ConfigString.GeometrieDir, $"geometrie-{JsonFileNum}.json");
            try
            {
                using (TextWriter textWriter = File.CreateText(filename))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(textWriter, retJson);
                }
                geometries.Clear();
                JsonFileNum++;
                return true;
            }
            catch (Exception exp)
            {
                // On failure the batch and file number stay unchanged. Each later Add, with Count
                // still at or above the limit, retries the write.
                TaskDialog.Show("geometries Error In Output Json File", exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the five arrays under the same property names the DataMember attributes give.
        /// </summary>
        private static bool RevitElement2JsonObject(_jsonElementGeometrie elementData, ref JObject componentObject)
        {
            JArray JVertices = new JArray();
            foreach (var vertex in elementData.vertices)
                JVertices.Add(vertex);
            componentObject.Add("positions", JVertices);

            JArray JUvs = new JArray();
            foreach (var uv in elementData.UVs)
                JUvs.Add(uv);
            componentObject.Add("uv", JUvs);

            JArray JNormals = new JArray();
            foreach (var normal in elementData.normals)
                JNormals.Add(normal);
            componentObject.Add("normals", JNormals);

            JArray JFaces = new JArray();
            foreach (var face in elementData.faces)
                JFaces.Add(face);
            componentObject.Add("indices", JFaces);

            JArray JMaterial = new JArray();
            foreach (var material in elementData.material)
                JMaterial.Add(material);
            componentObject.Add("materialIndices", JMaterial);

            return true;
        }

        //---------------------------------------------------------------
        // Here Implement IDisposable
        //---------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Each buffered mesh releases its lists before the shared list reference is
                // dropped.
                geometries.ForEach(st => st.Dispose());

                geometries = null;
            }
        }

        ~lstJsonGeometrie()
        {
            Dispose(false);
        }
    }
}
