using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace BelroVio
{
    /// <summary>
    /// State of one export run: the element being exported, the instance depth within it, the
    /// link being walked, and the counts and messages shown when the run ends. Reset starts a run.
    /// </summary>
    public static class ExportMonitor
    {
        /// <summary>
        /// Categories that ExportAddition exports from element geometry instead of the render walk.
        /// </summary>
        public static readonly List<BuiltInCategory> lstElementAdditionExport = new List<BuiltInCategory>
        {
            BuiltInCategory.OST_Rooms,
            BuiltInCategory.OST_PipeCurves
        };

        private static int s_foundByAPIElementNum;
        private static int s_elementNum;
        private static int s_exportedElementNum;
        private static int s_faceNum;
        private static int s_meshNum;
        private static readonly List<string> s_lstRevitLinks = new List<string>();
        private static readonly List<string> s_lstAdditionInfo = new List<string>();

        public static bool IsRealisticVisualStyle { get; set; }
        public static string RvtLinkId { get; set; } = string.Empty;
        public static bool IsInLinkedFile { get; set; }
        /// <summary>
        /// Where the link being walked is placed in the host; identity outside links.
        /// </summary>
        public static Transform LinkTransform { get; set; } = Transform.Identity;
        /// <summary>
        /// 0 outside instances; 1 for the instance directly under the element.
        /// </summary>
        public static int InstanceLevelInElement { get; private set; }
        public static bool ElementHasMesh { get; private set; }

        public static void Reset()
        {
            s_foundByAPIElementNum = s_elementNum = s_exportedElementNum = s_faceNum = s_meshNum = 0;
            s_lstRevitLinks.Clear();
            s_lstAdditionInfo.Clear();
            IsRealisticVisualStyle = false;
            RvtLinkId = string.Empty;
            IsInLinkedFile = false;
            LinkTransform = Transform.Identity;
            InstanceLevelInElement = 0;
            ElementHasMesh = false;
        }

        /// <summary>
        /// False for the categories ExportAddition exports, so they are not exported twice.
        /// </summary>
        public static bool IsNeedExport(Element element)
        {
            if (element.Category == null) return true;
            return !lstElementAdditionExport.Contains((BuiltInCategory)element.Category.GetHashCode());
        }

        public static void BeginElement()
        {
            ++s_elementNum;
            InstanceLevelInElement = 0;
            ElementHasMesh = false;
        }

        /// <summary>
        /// Whether the element produced mesh, that is whether it is written out.
        /// </summary>
        public static bool EndElement()
        {
            if (ElementHasMesh) ++s_exportedElementNum;
            return ElementHasMesh;
        }

        public static void BeginInstance() { ++InstanceLevelInElement; }
        public static void EndInstance() { --InstanceLevelInElement; }

        public static void IncFaceNum()
        {
            ++s_faceNum;
        }

        public static void IncMeshNum(int iNum)
        {
            s_meshNum += iNum;
            if (iNum > 0) ElementHasMesh = true;
        }

        /// <summary>
        /// True only the first time a link's path comes.
        /// </summary>
        public static bool AddRevitLink(string strPath)
        {
            if (s_lstRevitLinks.Contains(strPath)) return false;
            s_lstRevitLinks.Add(strPath);
            return true;
        }

        public static void UpdateFoundByAPIElementNum(Document doc)
        {
            s_foundByAPIElementNum += new FilteredElementCollector(doc).WhereElementIsNotElementType().ToElements().Count;
        }

        public static void AddAdditionInfo(string strTitle, string strInfo)
        {
            s_lstAdditionInfo.Add(strTitle + "：" + strInfo);
        }

        public static string GetSummary()
        {
            StringBuilder summary = new StringBuilder();
            summary.AppendLine("API找到的构件数：" + s_foundByAPIElementNum);
            summary.AppendLine("遍历的构件数：" + s_elementNum);
            summary.AppendLine("导出的构件数：" + s_exportedElementNum);
            summary.AppendLine("导出的面数：" + s_faceNum);
            summary.AppendLine("导出的三角面数：" + s_meshNum);
            foreach (string info in s_lstAdditionInfo.Distinct()) summary.AppendLine(info);
            return summary.ToString();
        }
    }
}
