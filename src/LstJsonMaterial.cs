/*
 * Turns MaterialTree objects into JSON material descriptions and writes them in numbered batches.
 * Add queues a material and returns its Uid, and once ConfigString.MaterNumPerFile materials are
 * pending it flushes materials-N.json under ConfigString.MaterialDir. FlushData converts each
 * material with RevitMaterial2JsonObject and keys the result by Uid. The conversion reads colours,
 * scalar values and up to three bitmap maps from the tree. Map lookups go through
 * GetBitmapSchemaInMaterials and GetImageInfoInBitmapSchema, which register each image with
 * DataCenter.texturemap and store the texture name it returns. MaterialIndex turns a Uid into a
 * global position only while that material is still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

using Autodesk.Revit.UI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace BelroVio {
    public class LstJsonMaterial : IDisposable {
        /// <summary>
        /// Pending materials for the current file, in the order added.
        /// </summary>
        List<MaterialTree> materials;
        private int JsonFileNum;

        public LstJsonMaterial() {
            materials = new List<MaterialTree>();
            JsonFileNum = 1;
        }

        public string Add(MaterialTree solnoTecMaterial) {
            materials.Add(solnoTecMaterial);
            // The flush runs after the append, so the material that fills a batch is already
            // written when its Uid is returned.
            if (materials.Count >= ConfigString.MaterNumPerFile) {
                FlushData();
            }
            return solnoTecMaterial.Uid;
        }

        public bool FlushData() {
            JObject material = new JObject();
            // Each material becomes a property named by its Uid, so Uids within one batch must
            // differ: JObject.Add throws on a repeated name, and this loop runs outside the try.
            // The conversion's false result is ignored, and whatever properties it added are still
            // written.
            for (int i = 0; i < materials.Count; ++i) {
                JObject imat = new JObject();
                RevitMaterial2JsonObject(materials[i], ref imat);
                material.Add(materials[i].Uid, imat);
            }
            JObject output = new JObject();
            output.Add("materials", material);
            //写入json文件  
            string jsonFilePath = Path.Combine(ConfigString.MaterialDir, string.Format("{0}-{1}.json", "materials", JsonFileNum));
            try {
                using (TextWriter tw = File.CreateText(jsonFilePath)) {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(tw, output);
                }
                // As in the other lists, the batch is cleared and renumbered only after a
                // successful write.
                materials.Clear();
                ++JsonFileNum;
                return true;
            }
            catch (Exception ex) {
                TaskDialog.Show("materials Error In Output Json File", ex.Message);
                return false;
            }
        }


        public bool RevitMaterial2JsonObject(MaterialTree material, ref JObject materialObj) {
            try {
                // With no root, the method adds nothing and still returns true.
                var Root = material.GetRoot();
                if (Root != null) {
                    // The schema name chooses the key spelling for most later lookups through
                    // MaterialStringConverter. It comes from BaseSchema, or from
                    // ImplementationGeneric when BaseSchema is empty.
                    string strKeyInTree = "BaseSchema", strSchema = Root.GetChildsContent(strKeyInTree).Value;
                    if (string.IsNullOrEmpty(strSchema)) {
                        strKeyInTree = "ImplementationGeneric";
                        strSchema = Root.GetChildsContent(strKeyInTree).Value;
                        // A path ending in Generic.xml is reduced to its parent folder name:
                        // a\b\Generic.xml splits on backslashes into a, b and Generic.xml and
                        // keeps b. With no backslash the split has one part, index -1 throws, and
                        // the full value is kept.
                        if (!string.IsNullOrEmpty(strSchema) && strSchema.EndsWith("Generic.xml")) {
                            string[] splitStr = Regex.Split(strSchema, "\\\\");
                            try { strSchema = splitStr[splitStr.Count() - 2]; }
                            catch (Exception) { }
                        }
                    }
                    //Get Material Name
                    strKeyInTree = "SOLNOTEC_materialName";
                    // GetChildsContent yields a key-value pair. A property is written only when
                    // the returned key equals the requested one, which is how each lookup below
                    // tests that its entry exists.
                    var strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        materialObj.Add("name", strSchemaKeyValuePair.Value);
                    }
                    //Get Material Id
                    strKeyInTree = "SOLNOTEC_materialId";
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        materialObj.Add("id", strSchemaKeyValuePair.Value);
                    }
                    //Get Material Surcecolor
                    bool boolIsExistColor = false;
                    strKeyInTree = "SOLNOTEC_surceface_color";
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        JArray color = new JArray();
                        try {
                            double[] intensity = ExportUtility.GetDoubleArray(strSchemaKeyValuePair.Value);
                            // Only the first three numbers are used. A value with fewer, or one
                            // GetDoubleArray cannot read, throws inside the try and leaves color
                            // unset.
                            for (int i = 0; i < 3; ++i) color.Add(intensity[i]);
                            materialObj.Add("color", color);
                            boolIsExistColor = true;
                        }
                        catch (Exception) { }
                    }
                    //Get Material AmbientColor
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_diffuse");
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        JArray ambientColor = new JArray();
                        try {
                            double[] intensity = ExportUtility.GetDoubleArray(strSchemaKeyValuePair.Value);
                            for (int i = 0; i < 3; ++i) ambientColor.Add(intensity[i]);
                            materialObj.Add("specular", ambientColor);
                            // The diffuse value is always written as specular, and also as color
                            // only when no surface colour was found, so the surface colour takes
                            // priority.
                            if (!boolIsExistColor) materialObj.Add("color", ambientColor);
                        }
                        catch (Exception) { }
                    }

                    //Get Material EmissiveColor
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_self_illum_filter_map");
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        JArray emissiveColor = new JArray();
                        try {
                            double[] intensity = ExportUtility.GetDoubleArray(strSchemaKeyValuePair.Value);
                            for (int i = 0; i < 3; ++i) emissiveColor.Add(intensity[i]);
                            materialObj.Add("emissive", emissiveColor);
                        }
                        catch (Exception) { }
                    }
                    //Get Material Tint As lightMapColor
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "common_Tint_toggle");
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    // The tint is read only when the toggle's value is true in any letter case,
                    // such as True or TRUE.
                    if (strSchemaKeyValuePair.Key == strKeyInTree && strSchemaKeyValuePair.Value.ToLower() == "true") {
                        strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "common_Tint_color");
                        strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                        if (strSchemaKeyValuePair.Key == strKeyInTree) {
                            JArray lightMapColor = new JArray();
                            try {
                                double[] intensity = ExportUtility.GetDoubleArray(strSchemaKeyValuePair.Value);
                                for (int i = 0; i < 3; ++i) lightMapColor.Add(intensity[i]);
                                materialObj.Add("tint", lightMapColor);
                            }
                            catch (Exception) { }
                        }
                    }
                    //Get Material Transparency
                    strKeyInTree = "SOLNOTEC_transparency";
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        // double.Parse is unguarded here and in the next two blocks. An unreadable
                        // value jumps to the outer catch and the method returns false, so every
                        // property after that point is missing while those already added remain.
                        var prop_opacity = new JProperty("opacity", double.Parse(strSchemaKeyValuePair.Value));
                        materialObj.Add(prop_opacity);
                    }
                    //Get Material Shininess
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_self_illum_color_temperature");
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        var prop_shininess = new JProperty("shininess", double.Parse(strSchemaKeyValuePair.Value));
                        materialObj.Add(prop_shininess);
                    }
                    //Get Material EmissiveIntensity 
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_self_illum_luminance");
                    strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                    if (strSchemaKeyValuePair.Key == strKeyInTree) {
                        var prop_emissiveIntensity = new JProperty("emissiveIntensity", double.Parse(strSchemaKeyValuePair.Value));
                        materialObj.Add(prop_emissiveIntensity);
                    }
                    //Get Material Map
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_diffuse_map");
                    // The diffuse map is written under the key map.
                    bool boolIsExistMap = GetBitmapSchemaInMaterials(Root.GetChild(strKeyInTree), "map", ref materialObj);
                    //Get bump Map to AOMap
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_bump_map");
                    // The bump map is written as aoMap, and its amount is looked up only when that
                    // map was stored.
                    boolIsExistMap = GetBitmapSchemaInMaterials(Root.GetChild(strKeyInTree), "aoMap", ref materialObj);
                    if (boolIsExistMap) {
                        //Get Amient intensity
                        strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_bump_amount");
                        strSchemaKeyValuePair = Root.GetChildsContent(strKeyInTree);
                        if (strSchemaKeyValuePair.Key == strKeyInTree) {
                            double aoMapIntensity = 0;
                            // TryParse keeps an unreadable amount from ending the rest of the
                            // conversion; the aoMapIntensity property is just left out.
                            if (double.TryParse(strSchemaKeyValuePair.Value, out aoMapIntensity)) {
                                var prop_aoMapIntensity = new JProperty("aoMapIntensity", aoMapIntensity);
                                materialObj.Add(prop_aoMapIntensity);
                            }
                        }
                    }
                    //Get Material SpecularMap
                    strKeyInTree = MaterialTree.MaterialStringConverter.Convert(strSchema, "generic_transparency");
                    // The transparency entry is read as a bitmap and written as specularMap.
                    boolIsExistMap = GetBitmapSchemaInMaterials(Root.GetChild(strKeyInTree), "specularMap", ref materialObj);
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private bool GetImageInfoInBitmapSchema(MaterialTree.Node material, string strKeyInJson, ref JObject materialObj) {
            try {
                // The material node here is the UnifiedBitmapSchema node. Without a bitmap entry,
                // or when GetImageRealPath returns an empty path relative to
                // ConfigString.JsonFileName, nothing is written and false is returned.
                var strSchemaKeyValuePair = material.GetChildsContent("unifiedbitmap_Bitmap");
                if (strSchemaKeyValuePair.Key == "unifiedbitmap_Bitmap") {
                    string strImageName = ExportUtility.GetMaterialAbsolutePath(strSchemaKeyValuePair.Value);
                    strImageName = ExportUtility.GetImageRealPath(strImageName, ConfigString.JsonFileName);
                    if (string.IsNullOrEmpty(strImageName)) return false;
                    // The image is registered with DataCenter.texturemap, and the short name it
                    // returns, not the source path, becomes the property value.
                    var jp_map = new JProperty(strKeyInJson, DataCenter.texturemap.Add(strImageName));
                    materialObj.Add(jp_map);
                }
                else return false;

                // Each optional texture setting is written under the map key plus a suffix, such
                // as mapScaleX or aoMapOffsetY. A failing parse returns false with the image and
                // any earlier settings already added.
                strSchemaKeyValuePair = material.GetChildsContent("texture_RealWorldScaleX");
                if (strSchemaKeyValuePair.Key == "texture_RealWorldScaleX") {
                    // The real-world scale becomes a repeat count through its reciprocal: a scale
                    // of 2 gives 0.5 and 0.25 gives 4. A scale of 0 gives infinity rather than an
                    // exception.
                    double wrepeat = 1 / double.Parse(strSchemaKeyValuePair.Value);
                    var jp_mapScaleX = new JProperty(strKeyInJson + "ScaleX", wrepeat);
                    materialObj.Add(jp_mapScaleX);
                }
                strSchemaKeyValuePair = material.GetChildsContent("texture_RealWorldScaleY");
                if (strSchemaKeyValuePair.Key == "texture_RealWorldScaleY") {
                    double hrepeat = 1 / double.Parse(strSchemaKeyValuePair.Value);
                    var jp_mapScaleY = new JProperty(strKeyInJson + "ScaleY", hrepeat);
                    materialObj.Add(jp_mapScaleY);
                }
                strSchemaKeyValuePair = material.GetChildsContent("texture_RealWorldOffsetX");
                if (strSchemaKeyValuePair.Key == "texture_RealWorldOffsetX") {
                    double woffset = double.Parse(strSchemaKeyValuePair.Value);
                    // Offsets are read in feet and written in millimetres.
                    woffset = ExportUtility.Feet2mm(woffset);
                    var jp_mapOffsetX = new JProperty(strKeyInJson + "OffsetX", woffset);
                    materialObj.Add(jp_mapOffsetX);
                }
                strSchemaKeyValuePair = material.GetChildsContent("texture_RealWorldOffsetY");
                if (strSchemaKeyValuePair.Key == "texture_RealWorldOffsetY") {
                    double hoffset = double.Parse(strSchemaKeyValuePair.Value);
                    hoffset = ExportUtility.Feet2mm(hoffset);
                    var jp_mapOffsetY = new JProperty(strKeyInJson + "OffsetY", hoffset);
                    materialObj.Add(jp_mapOffsetY);
                }
                strSchemaKeyValuePair = material.GetChildsContent("texture_WAngle");
                if (strSchemaKeyValuePair.Key == "texture_WAngle") {
                    // Degrees become radians, so 90 becomes about 1.5708.
                    double angleWAngle = double.Parse(strSchemaKeyValuePair.Value) * (Math.PI / 180);
                    var jp_mapRotation = new JProperty(strKeyInJson + "WAngle", angleWAngle);
                    materialObj.Add(jp_mapRotation);
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private bool GetBitmapSchemaInMaterials(MaterialTree.Node material, string strKeyInJson, ref JObject materialObj) {
            try {
                // The AssetSchema child of a map node is read first. Noise textures are followed
                // through their first colour slot until a schema other than noise appears, so a
                // bitmap nested in noise is still found. Any schema other than UnifiedBitmapSchema
                // gives false. Any exception, such as from a missing node, is swallowed and also
                // gives false.
                var material_AssetSchema = material.GetChild("AssetSchema");
                string strBitmapSchemaType = material_AssetSchema.content.Value;
                while (strBitmapSchemaType == "NoiseSchema") {
                    material_AssetSchema = material_AssetSchema.GetChild("noise_Color1").GetChild("AssetSchema");
                    strBitmapSchemaType = material_AssetSchema.content.Value;
                }
                if (strBitmapSchemaType == "UnifiedBitmapSchema")
                    return GetImageInfoInBitmapSchema(material_AssetSchema, strKeyInJson, ref materialObj);
            }
            catch (Exception) { }
            return false;
        }
      
        //返回已存入的参数对应输出列表中的索引,找不到返回-1
        public int MaterialIndex(string uid) {
            // Only pending materials are searched, so once a material's file is written its Uid
            // gives -1. When a Uid was queued twice, the last match wins. With MaterNumPerFile 50,
            // position 3 while building file 2 gives 53.
            int index = materials.FindLastIndex(m => m.Uid == uid);
            if (index != -1) index = (JsonFileNum - 1) * ConfigString.MaterNumPerFile + index;
            return index;
        }

        #region IDisposable Support
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Pending materials are dropped without being written.
                materials.Clear(); materials.TrimExcess();
            }
        }

        ~LstJsonMaterial() {
            Dispose(false);
        }
        #endregion
    }
}
