/*
 * Batches material descriptions for export and turns each one's tree of named values into a flat
 * JSON object. Add appends a MaterialTree and returns its Uid, flushing once MaxMaterialSize
 * materials are held. FlushData converts each material through RevitMaterial2JsonObject and writes
 * materials-N.json into ConfigString.MaterialDir, keyed by Uid. RevitMaterial2JsonObject first
 * works out a material type string. It passes that string with generic slot names to
 * MaterialTree.MaterialStringConverter.Convert to get each property's tree key. Texture slots go
 * to GetBitmapSchemaInMaterials, which follows noise schemas down to a unified bitmap that
 * GetImageInfoInBitmapSchema reads. MaterialIndex maps a Uid in the current batch to a global
 * index using the batch offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Autodesk.Revit.UI;

namespace BelroVio
{
    public class lstJsonMaterial
    {
        /// <summary>
        /// Batch size, and the stride used by MaterialIndex: batch N starts at global index (N − 1)
        /// × 10000.
        /// </summary>
        private const int MaxMaterialSize = 10000;
        static private List<MaterialTree> materials = new List<MaterialTree>();
        static private int JsonFileNum = 1;

        private lstJsonMaterial()
        {
        }

        static public string Add(MaterialTree solnoTecMaterial)
        {
            // No deduplication happens here. The same material added twice is held twice and,
            // sharing a Uid, clashes when flushed.
            materials.Add(solnoTecMaterial);
            
            if (materials.Count >= MaxMaterialSize)
            {
                FlushData();
            }

            return solnoTecMaterial.Uid;
        }

        static public bool FlushData()
        {
            JObject json = new JObject();
            // Uid values must be unique within a batch, because JObject.Add throws on a repeated
            // property name. This loop runs before the try block, so such a throw reaches the
            // caller. The conversion result is ignored, so a material whose conversion stopped
            // partway is still written with the properties gathered so far.
            for (int i = 0, imax = materials.Count; i < imax; i++)
            { 
                JObject property = new JObject();
                RevitMaterial2JsonObject(materials[i], ref property);
                json.Add(materials[i].Uid, property);
            }
            JObject retJson = new JObject();
            retJson.Add("materials", json);
            string filename = Path.Combine(ConfigString.MaterialDir, $"materials-{JsonFileNum}.json");
            try
            {
                using (TextWriter textWriter = File.CreateText(filename))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(textWriter, retJson);
                }
                materials.Clear();
                JsonFileNum++;
                return true;
            }
            catch (Exception exp)
            {
                // A failed write keeps the batch and file number, so a later flush retries the
                // same file name.
                TaskDialog.Show("materials Error In Output Json File", exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when an exception escapes the body; a null root yields true with
        /// nothing added. Properties are added one at a time, so a failure partway leaves those
        /// already added in materialObj.
        /// </summary>
        public static bool RevitMaterial2JsonObject(MaterialTree material, ref JObject materialObj)
        {
            try
            {
                MaterialTree.Node rootMat = material.GetRoot();
                if (rootMat != null)
                {
                    string strChildName = "BaseSchema";
                    // The type string selects the key names that MaterialStringConverter.Convert
                    // produces below. It comes from BaseSchema or, if that is empty, from
                    // ImplementationGeneric.
                    string strMatType = rootMat.GetChildsContent(strChildName).Value;
                    if (string.IsNullOrEmpty(strMatType))
                    {
                        strChildName = "ImplementationGeneric";
                        strMatType = rootMat.GetChildsContent(strChildName).Value;
                        if (!string.IsNullOrEmpty(strMatType))
                        {
                            if (strMatType.EndsWith("Generic.xml"))
                            {
                                // The pattern is a regex matching one backslash, so the path
                                // splits into folders. The second-to-last segment, the folder
                                // holding the file, becomes the type: A\Y\Generic.xml gives Y.
                                string[] pathChild = System.Text.RegularExpressions.Regex.Split(strMatType, "\\\\");
                                try
                                {
                                    // With no backslash the split yields one segment, so index −1
                                    // throws. The catch then keeps the whole path as the type.
                                    strMatType = pathChild[pathChild.Count() - 2];
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }

                    //Get product material name
                    strChildName = "SOLNOTEC_materialName";
                    KeyValuePair<string, string> strMaterialName = rootMat.GetChildsContent(strChildName);
                    // GetChildsContent signals a found child by returning a pair whose Key equals
                    // the requested name. Every lookup below uses that test.
                    if (strMaterialName.Key == strChildName)
                    {
                        materialObj.Add("name", strMaterialName.Value);
                    }

                    //Get product material id
                    strChildName = "SOLNOTEC_materialId";
                    KeyValuePair<string, string> strMaterialId = rootMat.GetChildsContent(strChildName);
                    if (strMaterialId.Key == strChildName)
                    {
                        materialObj.Add("id", strMaterialId.Value);
                    }

                    bool bHasDiffuse = false;
                    //先读表面色
                    strChildName = "SOLNOTEC_surceface_color";
                    // bHasDiffuse is set only after three values parse. A malformed surface colour
                    // therefore leaves color free for the fallback below.
                    KeyValuePair<string, string> strDiffuseColor = rootMat.GetChildsContent(strChildName);
                    if (strDiffuseColor.Key == strChildName)
                    {
                        JArray objDiffuse = new JArray();
                        try
                        {
                            double[] diffuseColor = ExportUtility.GetDoubleArray(strDiffuseColor.Value);
                            // Only the first three values are used. With fewer than three,
                            // indexing throws and the catch swallows it; nothing is added, because
                            // materialObj.Add comes after the loop.
                            for (int i = 0; i < 3; i++) objDiffuse.Add(diffuseColor[i]);
                            materialObj.Add("color", objDiffuse);
                            bHasDiffuse = true;
                        }
                        catch (Exception)
                        {

                        }
                    }

                    //Get product material specular color
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_diffuse");
                    KeyValuePair<string, string> strSpecularColor = rootMat.GetChildsContent(strChildName);
                    if (strSpecularColor.Key == strChildName)
                    {
                        JArray objSpecular = new JArray();
                        try
                        {
                            double[] specularColor = ExportUtility.GetDoubleArray(strSpecularColor.Value);
                            for (int i = 0; i < 3; i++) objSpecular.Add(specularColor[i]);
                            materialObj.Add("specular", objSpecular);
                            // The generic_diffuse value always becomes specular. It fills color
                            // only when no surface colour was written, which also keeps
                            // JObject.Add from meeting a duplicate color key.
                            if (!bHasDiffuse) materialObj.Add("color", objSpecular);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    //Get product material emissive color, maybe null
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_self_illum_filter_map");
                    KeyValuePair<string, string> strEmissive = rootMat.GetChildsContent(strChildName);
                    if (strEmissive.Key == strChildName)
                    {
                        JArray objEmissive = new JArray();
                        try
                        {
                            double[] emissiveColor = ExportUtility.GetDoubleArray(strEmissive.Value);
                            for (int i = 0; i < 3; i++) objEmissive.Add(emissiveColor[i]);
                            materialObj.Add("emissive", objEmissive);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    //Get product material tint color, maybe null
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "common_Tint_toggle");
                    KeyValuePair<string, string> strTintColor = rootMat.GetChildsContent(strChildName);
                    // The tint colour is read only when the toggle value is "true" in any letter
                    // case; any other value skips tint.
                    if (strTintColor.Key == strChildName && strTintColor.Value.ToLower() == "true")
                    {
                        strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "common_Tint_color");
                        strTintColor = rootMat.GetChildsContent(strChildName);
                        if (strTintColor.Key == strChildName)
                        {
                            JArray objTint = new JArray();
                            try
                            {
                                double[] tintColor = ExportUtility.GetDoubleArray(strTintColor.Value);
                                for (int i = 0; i < 3; i++) objTint.Add(tintColor[i]);
                                materialObj.Add("tint", objTint);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    //Get product material opacity
                    strChildName = "SOLNOTEC_transparency";
                    KeyValuePair<string, string> strOpacity = rootMat.GetChildsContent(strChildName);
                    if (strOpacity.Key == strChildName)
                    {
                        // Unlike the colours, these numeric properties use double.Parse with no
                        // inner try. An unparsable value ends the whole conversion through the
                        // outer catch and skips every property after it, including all texture
                        // maps.
                        JProperty objOpacity = new JProperty("opacity", double.Parse(strOpacity.Value));
                        materialObj.Add(objOpacity);
                    }

                    //Get product material shininess
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_self_illum_color_temperature");
                    KeyValuePair<string, string> strShininess = rootMat.GetChildsContent(strChildName);
                    if (strShininess.Key == strChildName)
                    {
                        JProperty objShininess = new JProperty("shininess", double.Parse(strShininess.Value));
                        materialObj.Add(objShininess);
                    }

                    //Get product material emissive intensity
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_self_illum_luminance");
                    KeyValuePair<string, string> strEmissiveIntensity = rootMat.GetChildsContent(strChildName);
                    if (strEmissiveIntensity.Key == strChildName)
                    {
                        JProperty objEmissiveIntensity = new JProperty("emissiveIntensity", double.Parse(strEmissiveIntensity.Value));
                        materialObj.Add(objEmissiveIntensity);
                    }

                    //Get product material diffuse image info, maybe null
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_diffuse_map");
                    // Each map lookup is independent; a missing or non-bitmap slot just leaves its
                    // keys out.
                    bool bGetAo = GetBitmapSchemaInMaterials(rootMat.GetChild(strChildName), "map", ref materialObj);

                    //Get product material bump map(ao map) image info, maybe null
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_bump_map");
                    // bGetAo is overwritten here, so aoMapIntensity depends only on the bump map
                    // having been written.
                    bGetAo = GetBitmapSchemaInMaterials(rootMat.GetChild(strChildName), "aoMap", ref materialObj);

                    //Get product ao map intensity
                    if (bGetAo)
                    {
                        strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_bump_amount");
                        KeyValuePair<string, string> strBumpAmount = rootMat.GetChildsContent(strChildName);
                        if (strBumpAmount.Key == strChildName)
                        {
                            double AoIntensity;
                            // TryParse means an unparsable bump amount is dropped without ending
                            // the conversion.
                            if (double.TryParse(strBumpAmount.Value, out AoIntensity))
                            {
                                JProperty objAoIntensity = new JProperty("aoMapIntensity", AoIntensity);
                                materialObj.Add(objAoIntensity);
                            }
                        }
                    }

                    //Get product material transparency image info in matreails generic_transparency slot, maybe null
                    strChildName = MaterialTree.MaterialStringConverter.Convert(strMatType, "generic_transparency");
                    // An image in the transparency slot is written under specularMap, with its
                    // transform values as specularMapScaleX and so on.
                    bGetAo = GetBitmapSchemaInMaterials(rootMat.GetChild(strChildName), "specularMap", ref materialObj);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the image under strKeyInJson and each transform value under that key plus a suffix,
        /// such as mapScaleX or aoMapWAngle. Returns false with nothing added when there is no
        /// bitmap or the path does not resolve. An exception after the image is added returns false
        /// but keeps the keys already added.
        /// </summary>
        private static bool GetImageInfoInBitmapSchema(MaterialTree.Node material, string strKeyInJson, ref JObject materialObj)
        {
            try
            {
                KeyValuePair<string, string> strBitmapPath = material.GetChildsContent("unifiedbitmap_Bitmap");
                string strImagePath;
                if (strBitmapPath.Key == "unifiedbitmap_Bitmap")
                {
                    string strAbsolutePath = ExportUtility.GetMaterialAbsolutePath(strBitmapPath.Value);
                    strImagePath = ExportUtility.GetImageRealPath(strAbsolutePath, ConfigString.JsonFileName);
                    if (string.IsNullOrEmpty(strImagePath)) return false;

                    // The property value is whatever DataCenter.texturemap.Add returns for the
                    // resolved path, not the path itself.
                    JProperty objMainImagePath = new JProperty(strKeyInJson, DataCenter.texturemap.Add(strImagePath));
                    materialObj.Add(objMainImagePath);
                }
                else
                    return false;

                strBitmapPath = material.GetChildsContent("texture_RealWorldScaleX");
                if (strBitmapPath.Key == "texture_RealWorldScaleX")
                {
                    // The stored scale is the reciprocal of the real-world size, so 2.0 becomes
                    // 0.5. A value of 0 gives infinity, since double division does not throw.
                    double dScale = 1.0 / double.Parse(strBitmapPath.Value);
                    JProperty objMainScalX = new JProperty(strKeyInJson + "ScaleX", dScale);
                    materialObj.Add(objMainScalX);
                }

                strBitmapPath = material.GetChildsContent("texture_RealWorldScaleY");
                if (strBitmapPath.Key == "texture_RealWorldScaleY")
                {
                    double dScale = 1.0 / double.Parse(strBitmapPath.Value);
                    JProperty objMainScalY = new JProperty(strKeyInJson + "ScaleY", dScale);
                    materialObj.Add(objMainScalY);
                }

                strBitmapPath = material.GetChildsContent("texture_RealWorldOffsetX");
                if (strBitmapPath.Key == "texture_RealWorldOffsetX")
                {
                    double dScale = double.Parse(strBitmapPath.Value);
                    // Offsets are converted from inches to millimetres, while the scales above are
                    // stored without unit conversion.
                    dScale = ExportUtility.Inches2mm(dScale);
                    JProperty objMainScalY = new JProperty(strKeyInJson + "OffsetX", dScale);
                    materialObj.Add(objMainScalY);
                }

                strBitmapPath = material.GetChildsContent("texture_RealWorldOffsetY");
                if (strBitmapPath.Key == "texture_RealWorldOffsetY")
                {
                    double dScale = double.Parse(strBitmapPath.Value);
                    dScale = ExportUtility.Inches2mm(dScale);
                    JProperty objMainScalY = new JProperty(strKeyInJson + "OffsetY", dScale);
                    materialObj.Add(objMainScalY);
                }

                strBitmapPath = material.GetChildsContent("texture_WAngle");
                if (strBitmapPath.Key == "texture_WAngle")
                {
                    // Converts degrees to radians: 90 becomes π/2, about 1.5708.
                    double dRadian = double.Parse(strBitmapPath.Value) * Math.PI / 180.0;
                    JProperty objMainScalY = new JProperty(strKeyInJson + "WAngle", dRadian);
                    materialObj.Add(objMainScalY);
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the slot's schema, after following any noise chain, is
        /// UnifiedBitmapSchema and its image info is read. Any exception while walking the tree
        /// gives false.
        /// </summary>
        private static bool GetBitmapSchemaInMaterials(MaterialTree.Node material, string strKeyInJson, ref JObject materialObj)
        {
            try
            {
                //Get bitmap schema
                MaterialTree.Node mTmp = material.GetChild("AssetSchema");
                string strMainBitmapType = mTmp.content.Value;
                // A noise schema is followed through its noise_Color1 input, repeating until a
                // non-noise schema is reached.
                while (strMainBitmapType == "NoiseSchema")
                {
                    mTmp = mTmp.GetChild("noise_Color1").GetChild("AssetSchema");
                    strMainBitmapType = mTmp.content.Value;
                }
                if (strMainBitmapType == "UnifiedBitmapSchema")
                    return GetImageInfoInBitmapSchema(mTmp, strKeyInJson, ref materialObj);
            }
            catch (Exception)
            {

            }
            return false;
        }

        static public int MaterialIndex(string uid)
        {
            // Searches only the current batch, so a Uid already flushed, or never added, returns
            // −1. In batch 2, local index 3 becomes 10003.
            int index = materials.FindLastIndex(m => m.Uid == uid);
            if(index!=-1)
                index += (JsonFileNum - 1) * MaxMaterialSize;
            return index;
        }
    }
}
