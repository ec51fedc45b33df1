/*
 * Shows one fixed dialog in Chinese, built only from literals. It reads neither Revit nor
 * BelroVio.ini, ignores which command link was clicked, and always returns Succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelroVio
{
    /// <summary>
    /// The ribbon's Help button: tells what Export does, where the zip goes and what BelroVio.ini
    /// holds.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class ExportHelp : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            TaskDialog td = new TaskDialog("帮助");
            td.MainInstruction = "导出模型";
            td.MainContent = "在三维视图中点击“导出模型”，将当前视图的模型（含链接模型、房间和管道）、材质、贴图、构件属性及可打印的平面视图导出为网页浏览器使用的JSON文件，并压缩为“文档名.zip”，保存到配置文件中JsonFilePath指定的文件夹。\n\n"
                + "配置文件BelroVio.ini与BelroVio.dll位于同一文件夹：\n"
                + "[UserData]\nJsonFilePath：导出压缩包的保存文件夹\n"
                + "[SystemData]\nFamilyParaPrelude：类型参数分组名的前缀\nAutodeskMaterialPath：Autodesk材质贴图库的文件夹\n\n"
                + "未找到配置文件时，导出前会询问是否按默认配置继续，或为您创建默认配置文件。";
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "好的");
            td.Show();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Returns true without looking at the application or the selection, so the Help button
            // is never disabled.
            return true;
        }
    }
}
