using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    /// <summary>
    /// Unit conversions, number strings, paths and element attributes shared by the export.
    /// Numbers are written and read in the current culture, as their readers parse them, separated by spaces.
    /// </summary>
    public static class ExportUtility
    {
        public static double Feet2mm(double dFeet)
        {
            return dFeet * 304.8;
        }

        public static double Inches2mm(double dInches)
        {
            return dInches * 25.4;
        }

        public static string RealString(double dValue)
        {
            return dValue.ToString();
        }

        public static string GetDoubleListAsString(IList<double> lstValue)
        {
            return string.Join(" ", lstValue.Select(RealString));
        }

        public static string GetDouble4AsString(double[] dValues)
        {
            return GetDoubleListAsString(dValues);
        }

        public static string GetDoubleArrayAsString(DoubleArray dValues)
        {
            return GetDoubleListAsString(dValues);
        }

        public static double[] GetDoubleArray(string strValue)
        {
            return strValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(st => double.Parse(st)).ToArray();
        }

        /// <summary>
        /// The 4x4 matrix column by column: BasisX, 0, BasisY, 0, BasisZ, 0, Origin, 1, so entries
        /// 12 to 14 are the translation.
        /// </summary>
        public static string GetMatrixAsString(ref Transform transform)
        {
            XYZ[] columns = { transform.BasisX, transform.BasisY, transform.BasisZ, transform.Origin };
            List<double> values = new List<double>(16);
            for (int i = 0; i < 4; i++) values.AddRange(new[] { columns[i].X, columns[i].Y, columns[i].Z, i == 3 ? 1.0 : 0.0 });
            return GetDoubleListAsString(values);
        }

        public static double[] GetMatrixStringAsDoubleArray(string strMatrix)
        {
            return GetDoubleArray(strMatrix);
        }

        public static int ColorToInt(Color color)
        {
            return (color.Red << 16) | (color.Green << 8) | color.Blue;
        }

        public static string GetMaterialId(ElementId materialId)
        {
            return materialId.ToString();
        }

        public static bool IsRoomUnPlaced(Room room)
        {
            return room.Location == null;
        }

        /// <summary>
        /// The first of the '|'-separated paths; a relative one lies under AutodeskMaterialPath.
        /// </summary>
        public static string GetMaterialAbsolutePath(string strValue)
        {
            string strPath = strValue.Split('|')[0];
            return Path.IsPathRooted(strPath) ? strPath : Path.Combine(ConfigString.AutodeskMaterialPath, strPath);
        }

        /// <summary>
        /// The image itself, else the file of that name in the default material library, else an
        /// empty string after the missing image is reported with strName.
        /// </summary>
        public static string GetImageRealPath(string strPath, string strName)
        {
            if (File.Exists(strPath)) return strPath;
            string strLibPath = Path.Combine(ConfigString.AutodeskMaterialPath, ConfigString.DefaultMaterialLib, Path.GetFileName(strPath));
            if (File.Exists(strLibPath)) return strLibPath;
            ExportMonitor.AddAdditionInfo("贴图丢失", strName + "：" + strPath);
            return string.Empty;
        }

        /// <summary>
        /// The element's id, name, category and type (and, where they apply, its bounding box in
        /// feet, group members and compound structure) under ElementSolnoTecGroup, then each
        /// parameter with a value under its group, and the type's parameters when bWithType.
        /// </summary>
        public static ElementAttributes GetElementProperties(Document doc, Element element, bool bWithType)
        {
            ElementAttributes attributes = new ElementAttributes();
            string group = ConfigString.ElementSolnoTecGroup;
            string strId = element.Id.ToString();
            // A linked element's id is prefixed with its link's, so it can't clash with the host's.
            if (ExportMonitor.IsInLinkedFile) strId = ExportMonitor.RvtLinkId + "_" + strId;
            attributes.Add(group, ConfigString.ElementId, strId);
            attributes.Add(group, ConfigString.ElementName, element.Name);
            attributes.Add(group, ConfigString.ElementCategory, GetCategoryName(element.Category));
            Element type = doc.GetElement(element.GetTypeId());
            attributes.Add(group, ConfigString.ElementType, type == null ? string.Empty : type.Name);

            BoundingBoxXYZ box = element.get_BoundingBox(null);
            if (box != null)
                attributes.Add(group, ConfigString.ElementBoundingBox, GetDoubleListAsString(new[] { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z }) + " ");
            if (element is Group modelGroup)
                attributes.Add(group, ConfigString.ElementModelGroupIds, string.Join(" ", modelGroup.GetMemberIds()));
            CompoundStructure structure = (type as HostObjAttributes)?.GetCompoundStructure();
            if (structure != null)
            {
                JObject layers = new JObject();
                IList<CompoundStructureLayer> lstLayer = structure.GetLayers();
                for (int i = 0; i < lstLayer.Count; i++)
                {
                    Element material = doc.GetElement(lstLayer[i].MaterialId);
                    layers.Add(i.ToString(), new JObject
                    {
                        { "Function", lstLayer[i].Function.ToString() },
                        { "Width", Feet2mm(lstLayer[i].Width) },
                        { "Material", material == null ? string.Empty : material.Name }
                    });
                }
                attributes.Add(group, ConfigString.ElementCompoundStructure, layers.ToString(Newtonsoft.Json.Formatting.None));
            }

            AddParameters(attributes, element, string.Empty);
            if (bWithType && type != null) AddParameters(attributes, type, ConfigString.FamilyParaPrelude);
            return attributes;
        }

        private static string GetCategoryName(Category category)
        {
            if (category == null) return string.Empty;
            int id = category.Id.IntegerValue;
            if (Enum.IsDefined(typeof(BuiltInCategory), id)) return Enum.GetName(typeof(BuiltInCategory), id);
            GlobalVars.gLstUnknownCategory.Add(new KeyValuePair<int, string>(id, category.Name));
            return category.Name;
        }

        private static void AddParameters(ElementAttributes attributes, Element element, string strPrelude)
        {
            foreach (Parameter parameter in element.Parameters)
            {
                if (!parameter.HasValue) continue;
                string value = parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
                attributes.Add(strPrelude + parameter.Definition.ParameterGroup, parameter.Definition.Name, value);
            }
        }
    }
}
