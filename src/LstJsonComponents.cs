/*
 * Collects one JSON record per element and writes the records out in numbered batches. Add turns a
 * RevitElement into a JObject and appends it to a shared JArray. Once the array holds
 * ConfigString.CompNumPerFile entries, FlushData writes it as components-N.json under
 * ConfigString.ComponentDir, empties it and advances N. A final partial batch is written only by
 * an explicit FlushData call after the last Add, because Dispose just clears what is pending.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelroVio {
    public class LstJsonComponents : IDisposable {
        /// <summary>
        /// Pending records not yet written. They are emptied only by a successful flush or by
        /// Dispose.
        /// </summary>
        private JArray components;
        /// <summary>
        /// Number of the next file to write. It starts at 1 and rises only after a successful
        /// write, so the file numbers have no gaps.
        /// </summary>
        private int JsonFileNum;

        public LstJsonComponents() {
            components = new JArray();
            JsonFileNum = 1;
        }

        /// <summary>
        /// geoIndex is written as the record's guid string, so 205 becomes "205".
        /// </summary>
        public void Add(RevitElement eleData, int geoIndex) {
            JObject vert = new JObject();
            RevitElement2JsonObject(eleData, geoIndex,ref vert);
            components.Add(vert);

            // The check runs after the append, so with CompNumPerFile set to 100 the hundredth Add
            // writes a file holding exactly 100 records.
            if (components.Count >= ConfigString.CompNumPerFile) {
                FlushData();
            }
        }

        public bool FlushData() {
            // File.CreateText overwrites an existing file of the same name, for example
            // components-3.json on the third flush.
            string jsonFilePath = Path.Combine(ConfigString.ComponentDir, string.Format("{0}-{1}.json", "components", JsonFileNum));
            JObject output = new JObject();
            output.Add("components", components);
            try {
                using (TextWriter tw = File.CreateText(jsonFilePath)) {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(tw, output);
                }
                // The batch is cleared and the number raised only after the write succeeds. On
                // failure the dialog is shown, the records stay pending, and the next flush
                // retries the same file name with the larger batch.
                components.Clear();
                ++JsonFileNum;
                return true;
            }
            catch (Exception ex) {
                TaskDialog.Show("components Error In Output Json File", ex.Message);
                return false;
            }
        }

        //输出到json文件中时需要的格式
        private bool RevitElement2JsonObject(RevitElement eleData, int iGeoIndex, ref JObject componentObject)
        {
            // A record is built in this order: guid, then name, category, type and id from the
            // LANBERENSolnotec group of ElementInfo, then materials, matrix, optional bounds and
            // group members, and last the attribute object. The same strValue variable is reused
            // for every lookup.
            componentObject.Add(new JProperty("guid", iGeoIndex.ToString()));

            string strValue = string.Empty;
            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementName", ref strValue);
            componentObject.Add(new JProperty("name", strValue));
            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementCategory", ref strValue);
            componentObject.Add(new JProperty("BuildInCategory", strValue));
            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementType", ref strValue);
            componentObject.Add(new JProperty("type", strValue));
            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementId", ref strValue);
            componentObject.Add(new JProperty("id", strValue));

            JArray jar = new JArray();
            // Material names are copied in the element's order as a plain string array.
            foreach (string strMaterialName in eleData.MaterialNames)
                jar.Add(strMaterialName);
            componentObject.Add(new JProperty("material", jar));


            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementMatrix", ref strValue);
            JArray matrix = new JArray();
            // The matrix string must parse into at least 16 doubles, because elements 0 to 15 are
            // read. Only elements 12 to 14, the translation part, are converted from feet to
            // millimetres, while the rotation and scale part stays unitless.
            List<double> xyz = new List<double>(ExportUtility.GetMatrixStringAsDoubleArray(strValue));
            for (int xyzTran = 12; xyzTran < 15; xyzTran++) xyz[xyzTran] = ExportUtility.Feet2mm(xyz[xyzTran]);
            for (int i = 0; i < 16; ++i) matrix.Add(xyz[i]);
            componentObject.Add(new JProperty("matrix", matrix));

            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementBoundingBox", ref strValue)) {
                // The value holds six space-separated numbers in feet: minimum x y z, then maximum
                // x y z. TrimEnd drops a trailing space that would otherwise give an empty seventh
                // token, so "0 0 0 1 2 3 " splits into six parts.
                string[] doubleParams = strValue.TrimEnd().Split(' ');
                JArray minBoundary = new JArray();
                minBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[0])));
                minBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[1])));
                minBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[2])));
                componentObject.Add(new JProperty("minBoundary", minBoundary));

                JArray maxBoundary = new JArray();
                maxBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[3])));
                maxBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[4])));
                maxBoundary.Add(ExportUtility.Feet2mm(double.Parse(doubleParams[5])));
                componentObject.Add(new JProperty("maxBoundary", maxBoundary));
            }
            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_GroupMember", ref strValue)) {
                JArray memberJArray = new JArray();
                // Member ids stay strings, one per space-separated token, after the same
                // trailing-space trim.
                var MemberIds = strValue.TrimEnd().Split(' ');
                foreach (var memberId in MemberIds) memberJArray.Add(memberId);
                componentObject.Add(new JProperty("MemberId", memberJArray));
            }

            //复合结构
            JObject obj_CompStructure = null;
            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_CompoundStructure", ref strValue)) {
                // The compound structure value is JSON text. It is parsed into an object and
                // nested under attribute.CompoundStructure rather than placed at the record's top
                // level.
                obj_CompStructure = JObject.Parse(strValue);
            }

            // Attributes are read after all the named lookups above. The bounding box, group
            // member and compound structure entries are written only when their lookup reports
            // success.
            JObject attributeJobject = eleData.ElementInfo.GetJsonObject();
            if (obj_CompStructure != null)
                attributeJobject.Add("CompoundStructure", obj_CompStructure);

            componentObject.Add(new JProperty("attribute", attributeJobject));

            return true;
        }

        #region IDisposable Support
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pending records are cleared without being written. The finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                components.Clear();
            }
        }

        ~LstJsonComponents() {
            Dispose(false);
        }
        #endregion
    }
}
