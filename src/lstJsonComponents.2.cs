/*
 * Collects one JSON object per exported element in a shared static array and writes them out in
 * numbered batch files. Add converts an element through RevitElement2JsonObject, appends it, and
 * calls FlushData once the array holds ConfigString.CompNumPerFile entries. Entries left below
 * that threshold are written only when FlushData is called directly. FlushData writes the batch as
 * components-N.json in ConfigString.ComponentDir, then clears the array and advances N. All state
 * is static, so every caller shares the same buffer and file counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    public class lstJsonComponents : IDisposable
    {
        /// <summary>
        /// Shared buffer of element objects not yet written; each successful FlushData empties it.
        /// </summary>
        public static JArray components = new JArray();
        /// <summary>
        /// Number used in the next output file name; starts at 1 and advances only after a
        /// successful write.
        /// </summary>
        private static int JsonFileNum = 1;

        private lstJsonComponents()
        {
        }

        public static void Add(RevitElement eleData, int geoIndex)
        {
            JObject property = new JObject();
            RevitElement2JsonObject(eleData, geoIndex, ref property);
            components.Add(property);
            // The check runs after each append. With a threshold of 500, the 500th Add writes
            // components-1.json and the 501st starts the next batch.
            if (components.Count >= ConfigString.CompNumPerFile)
                FlushData();
        }

        public static bool FlushData()
        {
            // An empty buffer still produces a file, with an empty components array, and still
            // advances the number.
            string filename = Path.Combine(ConfigString.ComponentDir, $"components-{JsonFileNum}.json");
            JObject json = new JObject();
            json.Add("components", components);
            try
            {
                using (TextWriter textWriter = File.CreateText(filename))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(textWriter, json);
                }
                components.Clear();
                JsonFileNum++;
                return true;
            }
            catch (Exception exp)
            {
                // A failed write leaves the buffer and file number untouched. A later flush then
                // retries the same file name with the same entries plus any added since.
                TaskDialog.Show("components Error In Output Json File", exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills componentObject in place and returns true whenever it returns. A parse failure
        /// propagates as an exception to Add. The guid property is the geometry index passed in,
        /// not a value read from the element.
        /// </summary>
        static private bool RevitElement2JsonObject(RevitElement eleData, int iGeoIndex, ref JObject componentObject)
        {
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

            JArray JMaterial = new JArray();
            foreach (string material in eleData.MaterialNames)
            {
                JMaterial.Add(material);
            }
            componentObject.Add(new JProperty("material", JMaterial));

            // The matrix string must yield at least 16 numbers. Only elements 12 to 14 are
            // converted from feet to millimetres as lengths; the other thirteen are written
            // unchanged.
            eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementMatrix", ref strValue);
            JArray JMatrix = new JArray();
            List<double> matrix = new List<double>(ExportUtility.GetMatrixStringAsDoubleArray(strValue));
            for (int i = 12; i < 15; i++) matrix[i] = ExportUtility.Feet2mm(matrix[i]);
            for (int i = 0; i < 16; i++) JMatrix.Add(matrix[i]);
            componentObject.Add("matrix", JMatrix);

            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_ElementBoundingBox", ref strValue))
            {
                // Expects six space-separated numbers: min x y z, then max x y z. TrimEnd stops a
                // trailing space from adding an empty token. For "0 0 0 1 2 3 ", the first three
                // values go through Feet2mm into minBoundary and the last three into maxBoundary.
                // double.Parse uses the current culture, so the decimal separator must match it.
                string[] strMinMax = strValue.TrimEnd().Split(' ');
                JArray objMin = new JArray()
                {
                    ExportUtility.Feet2mm(double.Parse(strMinMax[0])),
                    ExportUtility.Feet2mm(double.Parse(strMinMax[1])),
                    ExportUtility.Feet2mm(double.Parse(strMinMax[2]))
                };
                componentObject.Add("minBoundary", objMin);

                JArray objMax = new JArray()
                {
                    ExportUtility.Feet2mm(double.Parse(strMinMax[3])),
                    ExportUtility.Feet2mm(double.Parse(strMinMax[4])),
                    ExportUtility.Feet2mm(double.Parse(strMinMax[5]))
                };
                componentObject.Add("maxBoundary", objMax);
            }

            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_GroupMember", ref strValue))
            {
                JArray json = new JArray();
                // Each space-separated token becomes one member id, kept as a string.
                string[] members = strValue.TrimEnd().Split(' ');
                foreach (var member in members)
                    json.Add(member);
                componentObject.Add("MemberId", json);
            }

            JObject jObject = null;
            // The compound structure arrives as JSON text and is parsed into a nested object;
            // malformed text makes JObject.Parse throw.
            if (eleData.ElementInfo.RemoveAfterGet("LANBERENSolnotec", "LANBERENSolnotec_CompoundStructure", ref strValue))
                jObject = JObject.Parse(strValue);

            // The named keys above are read with RemoveAfterGet before GetJsonObject builds the
            // attribute object. The parsed compound structure is then nested inside it as
            // CompoundStructure.
            JObject attriObj = eleData.ElementInfo.GetJsonObject();
            if (jObject != null)
                attriObj.Add("CompoundStructure", jObject);

            componentObject.Add("attribute", attriObj);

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
            // Only the disposing path touches the static buffer; the finalizer path does nothing.
            // Setting the shared array to null affects every user of the class.
            if (disposing)
            {
                components.Distinct();
                components = null;
            }
        }

        ~lstJsonComponents()
        {
            Dispose(false);
        }
    }
}
