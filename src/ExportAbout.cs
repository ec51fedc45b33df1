/*
 * Shows a Revit task dialog with the file version and product version read from the running plugin
 * assembly's file, together with that file's path. It always returns success, and the command is
 * reported available in every context.
 */
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelroVio
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExportAbout : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Location is the path of the loaded plugin file, and FileVersionInfo reads the
            // version resource stored in that file rather than the assembly's identity.
            string path = Assembly.GetExecutingAssembly().Location;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            TaskDialog td = new TaskDialog("版本信息");
            td.MainInstruction = "版本信息";
            td.MainContent = string.Format("当前程序集版本：" + info.FileVersion + "\n当前产品版本：" + info.ProductVersion + "\n文件路径：" + path + "\n");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "好的");
            td.FooterText = "<a href=\"http://www.vendor.example\">更多信息</a>";
            td.Show();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Returning true without checking anything keeps the command enabled even when no
            // document is open.
            return true;
        }
    }
}
