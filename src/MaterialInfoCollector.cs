/*
 * Turns a Revit material's appearance asset into a MaterialTree labelled with a caller-given uid.
 * The constructor does all the reading. InitMaterialAsset goes from the material to its appearance
 * element to its rendering asset, swaps in a same-named library asset when that rendering asset is
 * sparse, and adds the material's name. ReadAsset then gives each property a child node and
 * recurses into sub-assets and connected properties, while ReadAssetProperty turns one leaf value
 * into a key and a string value. The Add methods append further key-value children to the root
 * afterwards, and Get hands back the tree.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelroVio
{
    /// <summary>
    /// 材质颜色信息收集器
    /// </summary>
    public class MaterialInfoCollector
    {
        /// <summary>
        /// Created in the constructor and never replaced, so Get never returns null, and every Add
        /// call changes the tree already handed out.
        /// </summary>
        private MaterialTree materialTree;
        public MaterialTree Get()
        {
            return materialTree;
        }
        public MaterialInfoCollector(Document doc, Autodesk.Revit.DB.ElementId materialId, string strUID)
        {
            materialTree = new MaterialTree() { Uid = strUID};
            // An invalid id gives a tree holding only the Uid and any values added later.
            if (materialId == Autodesk.Revit.DB.ElementId.InvalidElementId)
                return ;
            // InitMaterialAsset also adds the material-name child as a side effect, so that child
            // comes before the root's AssetSchema and property children. It gives null for an id
            // that is no Material or has no appearance element, and then the tree keeps only its
            // Uid.
            Autodesk.Revit.DB.Visual.Asset asset = InitMaterialAsset(doc, materialId);
            if (asset != null)
            {
                MaterialTree.Node rootNode = materialTree.GetRoot();
                rootNode.Type = "MainAssest";
                ReadAsset(asset, rootNode);
            }
        }

        /// <summary>
        /// Each Add call appends a new child to the root, so calling one twice gives two children
        /// with the same key.
        /// </summary>
        public void AddMaterialName(string name)
        {
            materialTree.GetRoot().AddChild().SetKeyValue("SOLNOTEC_materialName", name);
        }
        public void AddMaterialId(string id)
        {
            materialTree.GetRoot().AddChild().SetKeyValue("SOLNOTEC_materialId", id);
        }

        public void AddSurfaceColor(Autodesk.Revit.DB.Color color)
        {
            // Color bytes 0..255 become 0..1 floats with alpha 1, e.g. red 255, green 128, blue 0
            // gives 1, 0.502, 0, 1.
            double[] realColor = { color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, 1 };

            materialTree.GetRoot().AddChild().SetKeyValue("SOLNOTEC_surceface_color", ExportUtility.GetDouble4AsString(realColor));
        }

        public void AddTransparency(double dTransparency)
        {
            // ToString uses the current culture, so 0.25 is written with that culture's decimal
            // separator.
            materialTree.GetRoot().AddChild().SetKeyValue("SOLNOTEC_transparency", dTransparency.ToString());
        }
        protected Autodesk.Revit.DB.Visual.Asset InitMaterialAsset(Document doc, Autodesk.Revit.DB.ElementId materialId)
        {
            // The as-cast gives null for an element that is not a Material, and the method then
            // returns null without adding a name.
            Material material = doc.GetElement(materialId) as Material;
            if (material != null)
            {
                Autodesk.Revit.DB.ElementId visualMaterialId = material.AppearanceAssetId;
                if (visualMaterialId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    AppearanceAssetElement vMaterialElem = doc.GetElement(visualMaterialId) as AppearanceAssetElement;
                    if (vMaterialElem != null)
                    {
                        Autodesk.Revit.DB.Visual.Asset asset1 = vMaterialElem.GetRenderingAsset();
                        // 属性不全时从材质库中查找同名资源
                        if (asset1.Size < 5)
                        {
                            // These are appearance assets from the application's libraries, and
                            // the first one with a matching Name and LibraryName replaces the
                            // sparse asset. For example, an element asset with 3 properties is
                            // swapped for the library one, while the sample brick with 6 is kept.
                            // With no match, the element's own asset stays.
                            Autodesk.Revit.DB.Visual.AssetSet assetSet = doc.Application.get_Assets(Autodesk.Revit.DB.Visual.AssetType.Appearance);
                            foreach (Autodesk.Revit.DB.Visual.Asset libraryAsset in assetSet)
                            {
                                if (libraryAsset.Name == asset1.Name && libraryAsset.LibraryName == asset1.LibraryName)
                                {
                                    asset1 = libraryAsset;
                                    break;
                                }
                            }
                        }

                        // 搜集其他信息
                        AddMaterialName(material.Name);
                        return asset1;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The asset's schema name is set on the node before any child is added.
        /// </summary>
        protected void ReadAsset(Autodesk.Revit.DB.Visual.Asset asset, MaterialTree.Node treeNode)
        {
            //  这里本身是可以直接加的，但是为了问题好定位，所以有了下面的分解，以后可以直接在这加
            treeNode.SetKeyValue("AssetSchema",asset.Name);

            // Each property gets its own child node, and referenced sub-assets are read
            // recursively into that child.
            for (int i = 0; i < asset.Size; i++)
            {
                // The child is added before the property is read, so a property that yields no
                // value, such as an empty list or an unhandled type, still leaves an empty child.
                MaterialTree.Node tempNode = treeNode.AddChild();

                Autodesk.Revit.DB.Visual.AssetProperty aProperty = asset[i];
                if (!IsAsset(aProperty.Type))
                {
                    tempNode.Type = "pice";
                    ReadAssetProperty(aProperty, ref tempNode);
                }
                else
                {
                    Autodesk.Revit.DB.Visual.Asset asset2 = aProperty as Autodesk.Revit.DB.Visual.Asset;
                    tempNode.Type = "SubAssest";
                    // Here the key is the sub-asset's name and the value is the property's name,
                    // the reverse of leaf properties, whose key is the property name.
                    tempNode.SetKeyValue(asset2.Name, aProperty.Name);
                    ReadAsset(asset2, tempNode);
                }
                // Connected properties, such as texture maps, are read as children of the property
                // node they belong to.
                if (aProperty.NumberOfConnectedProperties == 0)
                    continue;
                foreach (Autodesk.Revit.DB.Visual.AssetProperty aConnectedProperty in aProperty.GetAllConnectedProperties())
                {
                    // The node's type stays ConnectedPropertie even when it holds a nested asset.
                    // For the sample brick, generic_diffuse gets one such child, read as the
                    // bitmap asset with AssetSchema UnifiedBitmapSchema and one child per bitmap
                    // property.
                    MaterialTree.Node subTreeNode = tempNode.AddChild();
                    subTreeNode.Type = "ConnectedPropertie";

                    if ( !IsAsset(aConnectedProperty.Type))
                    {
                        ReadAssetProperty(aConnectedProperty, ref subTreeNode);
                    }
                    else
                    {
                        Autodesk.Revit.DB.Visual.Asset asset3 = aConnectedProperty as Autodesk.Revit.DB.Visual.Asset;
                        ReadAsset(asset3, subTreeNode);
                    }
                    
                }
            }
        }
        protected static void ReadAssetProperty(Autodesk.Revit.DB.Visual.AssetProperty prop, ref MaterialTree.Node treeNode)
        {
            // A type with no case adds nothing, leaving the node with only its Type.
            switch (prop.Type)
            {
                case Autodesk.Revit.DB.Visual.AssetPropertyType.Integer:
                    Autodesk.Revit.DB.Visual.AssetPropertyInteger aPInteger = prop as Autodesk.Revit.DB.Visual.AssetPropertyInteger;
                    treeNode.SetKeyValue(aPInteger.Name, aPInteger.Value.ToString());
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDistance:
                    Autodesk.Revit.DB.Visual.AssetPropertyDistance aPDistance = prop as Autodesk.Revit.DB.Visual.AssetPropertyDistance;
                    // Distances are converted from their display unit to Revit internal units, so
                    // the tree stays in a single unit.
                    double distance = UnitUtils.ConvertToInternalUnits(aPDistance.Value, aPDistance.DisplayUnitType);
                    // For example, the sample's texture_RealWorldScaleX of 24 decimal inches is
                    // stored as 2.
                    treeNode.SetKeyValue(aPDistance.Name, distance.ToString());
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDouble:
                    Autodesk.Revit.DB.Visual.AssetPropertyDouble aPDouble = prop as Autodesk.Revit.DB.Visual.AssetPropertyDouble;
                    treeNode.SetKeyValue(aPDouble.Name, aPDouble.Value.ToString());
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDoubleArray2d:
                    Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d aPDoubleArray2d = prop as Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray2d;
                    // The 2d array and the 4x4 matrix go through GetDoubleArrayAsString on their
                    // Value, while 3d and 4d arrays go through GetDoubleListAsString on
                    // GetValueAsDoubles.
                    treeNode.SetKeyValue(aPDoubleArray2d.Name, ExportUtility.GetDoubleArrayAsString(aPDoubleArray2d.Value));
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDoubleArray3d:
                    Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d aPDoubleArray3d = prop as Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray3d;
                    treeNode.SetKeyValue(aPDoubleArray3d.Name, ExportUtility.GetDoubleListAsString(aPDoubleArray3d.GetValueAsDoubles()));
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDoubleArray4d:
                    Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d aPDoubleArray4d = prop as Autodesk.Revit.DB.Visual.AssetPropertyDoubleArray4d;
                    // For the sample brick's generic_diffuse, this is the list 0.6, 0.3, 0.2, 1.
                    treeNode.SetKeyValue(aPDoubleArray4d.Name, ExportUtility.GetDoubleListAsString(aPDoubleArray4d.GetValueAsDoubles()));
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeString:
                    Autodesk.Revit.DB.Visual.AssetPropertyString aPString = prop as Autodesk.Revit.DB.Visual.AssetPropertyString;
                    treeNode.SetKeyValue(aPString.Name, aPString.Value.ToString());
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.Boolean:
                    Autodesk.Revit.DB.Visual.AssetPropertyBoolean aPBoolean = prop as Autodesk.Revit.DB.Visual.AssetPropertyBoolean;
                    treeNode.SetKeyValue(aPBoolean.Name, aPBoolean.Value.ToString());
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.AssetTypeDoubleArray4d44:
                    Autodesk.Revit.DB.Visual.AssetPropertyDoubleMatrix44 aPDoubleArray4d44 = prop as Autodesk.Revit.DB.Visual.AssetPropertyDoubleMatrix44;
                    treeNode.SetKeyValue(aPDoubleArray4d44.Name, ExportUtility.GetDoubleArrayAsString(aPDoubleArray4d44.Value));
                    break;

                case Autodesk.Revit.DB.Visual.AssetPropertyType.List:
                    Autodesk.Revit.DB.Visual.AssetPropertyList aPList = prop as Autodesk.Revit.DB.Visual.AssetPropertyList;
                    IList<Autodesk.Revit.DB.Visual.AssetProperty> aProperties = aPList.GetValue() as IList<Autodesk.Revit.DB.Visual.AssetProperty>;
                    // An empty list adds no value, and so does a list whose first item is not an
                    // integer.
                    if (aProperties.Count == 0)
                    {
                        // Returning here leaves the method just as break would, since nothing
                        // follows the switch.
                        return;
                    }
                    Autodesk.Revit.DB.Visual.AssetPropertyType tt = aProperties[0].Type;
                    if (tt == Autodesk.Revit.DB.Visual.AssetPropertyType.Integer)
                    {
                        // Only the first item's type is checked, and every item is written to this
                        // one node under its own name.
                        foreach (Autodesk.Revit.DB.Visual.AssetProperty aTempProperty in aProperties)
                        {
                            Autodesk.Revit.DB.Visual.AssetPropertyInteger aPInteger1 = aTempProperty as Autodesk.Revit.DB.Visual.AssetPropertyInteger;
                            treeNode.SetKeyValue(aPInteger1.Name, aPInteger1.Value.ToString());
                        }
                    }
                    
                    break;
                case Autodesk.Revit.DB.Visual.AssetPropertyType.APT_UI:
                    // The value written is the name of the property's type, not a property value.
                    treeNode.SetKeyValue(prop.Name, prop.Type.ToString());
                    break;
            }
        }

        /// <summary>
        /// Only asset-type properties, such as connected sub-assets, are treated as nested assets to
        /// recurse into.
        /// </summary>
        protected static bool IsAsset(Autodesk.Revit.DB.Visual.AssetPropertyType type)
        {
            if (type == Autodesk.Revit.DB.Visual.AssetPropertyType.Asset)
            {
                return true;
            }
            return false;
        }

    }
}
