/*
 * Collects triangle meshes as flat JSON arrays, drops duplicates within the current batch and
 * writes the meshes in numbered files. Add wraps a RevitElement's points, normals, UVs and faces
 * in the nested _jsonElementGeometrie, looks for an equal mesh among the pending ones, and returns
 * a global index built from the file number and the position in the batch. When the batch reaches
 * ConfigString.GeomNumPerFile, FlushData writes geometrie-N.json keyed by those same global
 * indices, so each index Add returns is the key of its mesh in the output. Meshes in different
 * files are never compared, so a repeated mesh in a later batch gets a new index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelroVio
{
    public class LstJsonGeometrie : IDisposable {

        /// <summary>
        /// Holds one mesh as flat lists: three values per point and per normal, two per UV, three
        /// vertex indices per triangle and one material index per triangle, so material has a third
        /// as many entries as faces. The DataMember names match the keys FlushData writes by hand.
        /// </summary>
        protected class _jsonElementGeometrie : IEquatable<_jsonElementGeometrie>, IDisposable {
            //顶点坐标
            [DataMember(Name = "positions")]
            public List<double> vertices;

            //uv坐标
            [DataMember(Name = "uv")]
            public List<double> UVs;

            //法线
            [DataMember(Name = "normals")]
            public List<double> normals;

            //三角形信息
            [DataMember(Name = "indices")]
            public List<int> faces;

            //材料指向,注意：多个面可以访问同一个材料,一个面也只能对应一个材料
            [DataMember(Name = "materialIndices")]
            public List<int> material;

            /// <summary>
            /// Two meshes are equal only when all five lists match element by element, with exact
            /// double comparison. List.LastIndexOf in Add reaches this method through IEquatable.
            /// </summary>
            public bool Equals(_jsonElementGeometrie other) {
                if (!faces.SequenceEqual(other.faces)) return false;
                if (!vertices.SequenceEqual(other.vertices)) return false;
                if (!normals.SequenceEqual(other.normals)) return false;
                if (!UVs.SequenceEqual(other.UVs)) return false;

                //材料或许这里可以不需要比较
                if (!material.SequenceEqual(other.material)) return false;

                return true;
            }

            public override int GetHashCode() {
                return faces.GetHashCode() ^ vertices.GetHashCode() ^ normals.GetHashCode() ^ UVs.GetHashCode() ^ material.GetHashCode();
            }
            public _jsonElementGeometrie(RevitElement eleData) {
                //vertices
                vertices = new List<double>();
                // Each position coordinate is converted from feet to millimetres. UVs below are
                // copied unchanged.
                foreach (XYZ p in eleData.Points) {
                    vertices.Add(ExportUtility.Feet2mm(p.X));
                    vertices.Add(ExportUtility.Feet2mm(p.Y));
                    vertices.Add(ExportUtility.Feet2mm(p.Z));
                }
                //normals
                normals = new List<double>();
                foreach (XYZ p in eleData.Normals) {
                    // Normals are unit vectors, so they are not scaled like positions.
                    normals.Add(p.X);
                    normals.Add(p.Y);
                    normals.Add(p.Z);
                }
                UVs = new List<double>();
                foreach (UV p in eleData.UVs) {
                    UVs.Add(p.U);
                    UVs.Add(p.V);
                }

                faces = new List<int>();
                material = new List<int>();
                // Each face adds its three vertex indices and one material index, which keeps
                // materialIndices aligned with the triangle number: triangle k uses indices 3k to
                // 3k+2 and material k.
                foreach (RevitElement.Face aface in eleData.Faces) {
                    faces.Add(aface.V1);
                    faces.Add(aface.V2);
                    faces.Add(aface.V3);
                    material.Add(aface.VMaterial);
                }
            }

            #region IDisposable Support
            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing) {
                if (disposing) {
                    // Every list is emptied and trimmed to release its storage.
                    vertices.Clear(); vertices.TrimExcess();
                    UVs.Clear(); UVs.TrimExcess();
                    normals.Clear(); normals.TrimExcess();
                    faces.Clear(); faces.TrimExcess();
                    material.Clear(); material.TrimExcess();
                }
            }

            ~_jsonElementGeometrie() {
                Dispose(false);
            }
            #endregion
        }
        /// <summary>
        /// Pending meshes for the current file, with capacity reserved for one full batch.
        /// </summary>
        private List<_jsonElementGeometrie> geometries;
        private int JsonFileNum;

        public LstJsonGeometrie() {
            geometries = new List<_jsonElementGeometrie>(ConfigString.GeomNumPerFile);
            JsonFileNum = 1;
        }

        public int Add(RevitElement eleData) {
            _jsonElementGeometrie Data = new _jsonElementGeometrie(eleData);
            int index = -1;
            // LastIndexOf looks for an equal pending mesh. If one exists, the new wrapper is
            // dropped and the existing position is reused; otherwise the mesh is appended at the
            // end.
            if ((index = geometries.LastIndexOf(Data)) == -1) {
                geometries.Add(Data);
                index = geometries.Count - 1;
            }
            // The position is shifted past all earlier files, which assumes each held exactly
            // GeomNumPerFile meshes, as the automatic flush produces. With 100 per file, position
            // 5 while building file 3 gives 205.
            if (index != -1) index += (JsonFileNum - 1) * ConfigString.GeomNumPerFile;
            // The flush runs after the index is computed, so the index returned for the mesh that
            // fills a batch refers to the file just written.
            if (geometries.Count >= ConfigString.GeomNumPerFile) {
                FlushData();
            }
            return index;
        }

        public bool FlushData() {
            JObject geometrys = new JObject();
            // Keys start from the same offset Add used, so the i-th pending mesh is written under
            // the index Add returned for it.
            int index = (JsonFileNum - 1) * ConfigString.GeomNumPerFile;
            for (int i = 0; i < geometries.Count; ++i) {
                JObject vert = new JObject();
                RevitElement2JsonObject(geometries[i], ref vert);
                geometrys.Add((index++).ToString(), vert);
            }
            JObject output = new JObject();
            output.Add("geometries", geometrys);
            string jsonFilePath = Path.Combine(ConfigString.GeometrieDir, string.Format("{0}-{1}.json", "geometrie", JsonFileNum));
            try {
                using (TextWriter tw = File.CreateText(jsonFilePath)) {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(tw, output);
                }
                // The batch is cleared and the file number raised only after a successful write. A
                // failed write keeps everything pending for a retry under the same name.
                geometries.Clear();
                ++JsonFileNum;
                return true;
            }
            catch(Exception ex) {
                TaskDialog.Show("geometries Error In Output Json File", ex.Message);
                return false;
            }
        }

        //输出到json文件中时需要的格式
        private bool RevitElement2JsonObject(_jsonElementGeometrie elementData, ref JObject componentObject)
        {
            // Each list is copied into a JArray under its DataMember name, giving keys in the
            // order positions, uv, normals, indices, materialIndices.
            JArray vertices = new JArray();
            foreach (double d in elementData.vertices) vertices.Add(d);
            componentObject.Add("positions", vertices);

            JArray uv = new JArray();
            foreach (double d in elementData.UVs) uv.Add(d);
            componentObject.Add("uv", uv);

            JArray normals = new JArray();
            foreach (double p in elementData.normals) normals.Add(p);
            componentObject.Add("normals", normals);

            JArray faces = new JArray();
            foreach (int p in elementData.faces) faces.Add(p);
            componentObject.Add("indices", faces);

            JArray material = new JArray();
            foreach (int p in elementData.material) material.Add(p);
            componentObject.Add("materialIndices", material);

            return true;
        }

        #region IDisposable Support
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Pending meshes are disposed and dropped without being written, so a final
                // FlushData is needed first to keep them.
                geometries.ForEach(st => st.Dispose());
                geometries.Clear(); geometries.TrimExcess();
            }
        }

        ~LstJsonGeometrie() {
            Dispose(false);
        }
        #endregion
    }
}
