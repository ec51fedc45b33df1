/*
 * Turns a range of RevitElement records into one JSON document. Each element's mesh becomes a
 * geometry record, and meshes that compare equal are stored only once. Each element also becomes a
 * component that points to its geometry by index and carries its name, type, id, matrix and
 * remaining attributes. JsomFormat builds the whole tree in its constructor, and PrintJson writes
 * it with Json.NET. Building a component removes its LANBERENSolnotec_ keys from the element's
 * ElementInfo, so the source elements are changed by the export.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BelroVio
{
    #region NORSAVAN Json View
    /// <summary>
    /// Json.NET honours DataContract and DataMember, so these private fields are written under the
    /// given names, such as "guid" for the geometry index.
    /// </summary>
    [DataContract]
    public class jsonElementComponents : IDisposable
    {
        [DataMember(Name = "attribute")]
        private Dictionary<string, string> attributes;
        [DataMember(Name = "guid")]
        private string strGeoIndex;
        [DataMember(Name = "name")]
        private string strName;
        [DataMember(Name = "type")]
        private string strType;
        [DataMember(Name = "id")]
        private string strId;
        [DataMember(Name = "matrix")]
        private List<double> lstMatrix;

        /// <summary>
        /// All four LANBERENSolnotec_ keys must be present, or the dictionary indexer throws
        /// KeyNotFoundException. Because the keys are removed, a second component built from the
        /// same element also throws.
        /// </summary>
        public jsonElementComponents(ref RevitElement eleData, int iGeoIndex)
        {
            strGeoIndex = iGeoIndex.ToString();
            strName = eleData.ElementInfo["LANBERENSolnotec_ElementName"];
            eleData.ElementInfo.Remove("LANBERENSolnotec_ElementName");
            strType = eleData.ElementInfo["LANBERENSolnotec_ElementType"];
            eleData.ElementInfo.Remove("LANBERENSolnotec_ElementType");
            strId = eleData.ElementInfo["LANBERENSolnotec_ElementId"];
            eleData.ElementInfo.Remove("LANBERENSolnotec_ElementId");
            string matrix = eleData.ElementInfo["LANBERENSolnotec_ElementMatrix"];
            eleData.ElementInfo.Remove("LANBERENSolnotec_ElementMatrix");
            lstMatrix = new List<double>(ExportUtility.GetMatrixStringAsDoubleArray(matrix));

            // Only entries 12, 13 and 14 are passed through Feet2mm, and the rest stay as parsed.
            // The parsed matrix must therefore hold at least 15 values, or the indexer throws.
            for (int i = 12; i < 15; i++)
                lstMatrix[i] = ExportUtility.Feet2mm(lstMatrix[i]);
            // Whatever is left in ElementInfo after the removals above is written out as the
            // "attribute" map.
            attributes = eleData.ElementInfo;
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the references are dropped. The finalizer path, with disposing false, does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                attributes = null;
                strGeoIndex = null;
                strName = null;
                strType = null;
                strId = null;
                lstMatrix = null;
            }
        }

        ~jsonElementComponents()
        {
            Dispose(false);
        }
        #endregion
    }

    [DataContract]
    public class jsonElementGeometrie : IEquatable<jsonElementGeometrie>, IDisposable
    {
        [DataMember(Name = "positions")]
        private List<double> vertices;
        [DataMember(Name = "uv")]
        private List<double> UVs;
        [DataMember(Name = "normals")]
        private List<double> normals;
        [DataMember(Name = "indices")]
        private List<int> faces;
        [DataMember(Name = "colors")]
        private List<double> materials;
        [DataMember(Name = "texture")]
        private List<string> images;
        [DataMember(Name = "textureIndices")]
        private List<int> textures;
        [DataMember(Name = "materialIndices")]
        private List<int> faceMaterials;

        /// <summary>
        /// Compares every list in order, element by element, so two geometries match only if they
        /// have identical vertex, index, colour and texture data. List.IndexOf in LstJsonElement
        /// uses this method to find duplicates. A null argument throws.
        /// </summary>
        public bool Equals(jsonElementGeometrie other)
        {
            if (!faces.SequenceEqual(other.faces)) return false;
            else if (!vertices.SequenceEqual(other.vertices)) return false;
            else if (!normals.SequenceEqual(other.normals)) return false;
            else if (!UVs.SequenceEqual(other.UVs)) return false;
            else if (!materials.SequenceEqual(other.materials)) return false;
            else if (!textures.SequenceEqual(other.textures)) return false;
            else if (!faceMaterials.SequenceEqual(other.faceMaterials)) return false;
            else if (!images.SequenceEqual(other.images)) return false;
            else return true;
        }

        public override int GetHashCode()
        {
            return faces.GetHashCode() ^ vertices.GetHashCode() ^ normals.GetHashCode() ^ UVs.GetHashCode() ^ materials.GetHashCode() ^ textures.GetHashCode() ^ faceMaterials.GetHashCode();
        }

        /// <summary>
        /// Flattens the element's data into parallel lists: three values per point and per normal,
        /// and two per UV. Each face gives three vertex indices plus one material index and one
        /// texture index. For example, two triangles give six indices, two material indices and two
        /// texture indices.
        /// </summary>
        public jsonElementGeometrie(ref RevitElement eleData)
        {
            vertices = new List<double>();
            foreach (XYZ index in eleData.Points)
            {
                vertices.Add(ExportUtility.Feet2mm(index.X));
                vertices.Add(ExportUtility.Feet2mm(index.Y));
                vertices.Add(ExportUtility.Feet2mm(index.Z));
            }

            normals = new List<double>();
            foreach (XYZ normal in eleData.Normals)
            {
                normals.Add(normal.X);
                normals.Add(normal.Y);
                normals.Add(normal.Z);
            }

            UVs = new List<double>();
            foreach (UV index in eleData.UVs)
            {
                UVs.Add(index.U);
                UVs.Add(index.V);
            }

            faces = new List<int>();
            faceMaterials = new List<int>();
            textures = new List<int>();

            foreach (RevitElement.Face index in eleData.Faces)
            {
                faces.Add(index.V1);
                faces.Add(index.V2);
                faces.Add(index.V3);
                faceMaterials.Add(index.VMaterial);
                // A material index of -1 marks a face without a material, and its texture index is
                // also -1. Any other value must be a valid position in eleData.Materials.
                if (index.VMaterial == -1)
                    textures.Add(-1);
                else
                    textures.Add(eleData.Materials[index.VMaterial].imageIndex);
            }

            materials = new List<double>();

            // Each material writes red, green, blue scaled to 0..1 and then transparency, e.g.
            // colour 255,128,0 gives 1, 0.502, 0; a material without a colour writes -1 for each
            // of the three, so every material takes four entries.
            foreach (RevitElement.Material revitMat in eleData.Materials)
            {
                if (revitMat.color != null)
                {
                    materials.Add(revitMat.color.Red / 255.0);
                    materials.Add(revitMat.color.Green / 255.0);
                    materials.Add(revitMat.color.Blue / 255.0);
                }
                else
                    materials.AddRange(new double[] { -1, -1, -1 });
                materials.Add(revitMat.transparency);
            }

            // The image names are copied into a new list, so this geometry does not share that
            // list with the element.
            images = new List<string>();
            foreach (string img in eleData.Images)
            {
                images.Add(img);
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each list is cleared and trimmed before being dropped. After this the fields are null,
        /// so a second Dispose throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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

                materials.Clear();
                materials.TrimExcess();
                materials = null;

                images.Clear();
                images.TrimExcess();
                images = null;

                textures.Clear();
                textures.TrimExcess();
                textures = null;

                faceMaterials.Clear();
                faceMaterials.TrimExcess();
                faceMaterials = null;
            }
        }

        ~jsonElementGeometrie()
        {
            Dispose(false);
        }
        #endregion
    }
    [DataContract]
    public class LstJsonElement : IDisposable
    {
        [DataMember(Name = "components")]
        private List<jsonElementComponents> components;
        [DataMember(Name = "geometrie")]
        private List<jsonElementGeometrie> geometries;

        /// <summary>
        /// Walks positions iStart to iStart + iLength - 1, which must lie within the list. For
        /// example, if elements A, B and C have meshes where C equals A, then geometries holds [A,
        /// B] and the components' guid values are 0, 1 and 0.
        /// </summary>
        public LstJsonElement(ref lstRevitElement lstEleData, int iStart, int iLength)
        {
            components = new List<jsonElementComponents>(iLength);
            geometries = new List<jsonElementGeometrie>(iLength);

            for (int index = iStart; index < iStart + iLength; index++)
            {
                int iGeoIndex;

                RevitElement eleData = lstEleData.ElementAt(index);
                jsonElementGeometrie elementGeo = new jsonElementGeometrie(ref eleData);

                // IndexOf scans every stored geometry with Equals, so the work grows with the
                // square of the number of distinct meshes.
                if ((iGeoIndex = geometries.IndexOf(elementGeo)) == -1)
                {
                    geometries.Add(elementGeo);
                    iGeoIndex = geometries.Count - 1;
                }
                // The geometry index must be known before the component is built, because the
                // component stores it as its "guid".
                components.Add(new jsonElementComponents(ref eleData, iGeoIndex));
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each child component and geometry is disposed before the lists are dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                components.ForEach(st => st.Dispose());
                components = null;

                geometries.ForEach(st => st.Dispose());
                geometries = null;
            }
        }

        ~LstJsonElement()
        {
            Dispose(false);
        }
        #endregion
    }

    public class JsomFormat : IDisposable
    {
        private LstJsonElement _json;
        public JsomFormat(ref lstRevitElement lstEleData)
        {
            // Covers the whole list, from position 0 through Count.
            _json = new LstJsonElement(ref lstEleData, 0, lstEleData.Count);
        }

        public JsomFormat(ref lstRevitElement lstEleData, int iStart, int iLength)
        {
            _json = new LstJsonElement(ref lstEleData, iStart, iLength);
        }

        /// <summary>
        /// Serialises the tree as indented JSON and overwrites any existing file at strPath. Any
        /// failure, in serialisation or in writing, is shown in a Revit task dialog and reported as
        /// false instead of being thrown.
        /// </summary>
        public bool PrintJson(string strPath)
        {
            try
            {
                string content = JsonConvert.SerializeObject(_json, Formatting.Indented);
                System.IO.File.WriteAllText(strPath, content);
            }
            catch (Exception e)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Error In Output Json File", e.Message);
                return false;
            }
            return true;
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _json.Dispose();
                _json = null;
            }
        }

        ~JsomFormat()
        {
            Dispose(false);
        }
        #endregion
    }
    #endregion
}
