using System.IO;
using System.IO.Compression;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelroVio
{
    /// <summary>
    /// The ribbon's Export button: exports the active 3D view, with its links, the extra
    /// categories and the printable plan views, into the temp folder InitConfig made, then zips
    /// that folder into JsonFilePath as the document's title + ".zip".
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportCmd : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            View3D view = doc.ActiveView as View3D;

            if (!ConfigString.InitConfig())
                return Result.Cancelled;

            ConfigString.JsonFileName = doc.Title;
            ExportMonitor.Reset();
            ExportMonitor.IsRealisticVisualStyle = view.DisplayStyle == DisplayStyle.Realistic;
            ExportMonitor.UpdateFoundByAPIElementNum(doc);

            // ExportContext.Finish runs ExportAddition and writes the files.
            DataCenter.Init();
            CustomExporter exporter = new CustomExporter(doc, new ExportContext(new ExportHandler(doc)));
            exporter.Export(view);

            new ExportPlanView(doc).Export();
            DataCenter.Clear();

            Directory.CreateDirectory(ConfigString.JsonFilePath);
            string strZipFile = Path.Combine(ConfigString.JsonFilePath, ConfigString.JsonFileName + ConfigString.CompressionName);
            File.Delete(strZipFile);
            ZipFile.CreateFromDirectory(ConfigString.TmpOutputDir, strZipFile);
            Directory.Delete(ConfigString.TmpOutputDir, true);

            TaskDialog.Show("导出完成", ExportMonitor.GetSummary() + "文件：" + strZipFile);
            return Result.Succeeded;
        }

        /// <summary>
        /// The export walks a 3D view, so the button is enabled only while one is active.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uidoc = applicationData.ActiveUIDocument;
            return uidoc != null && uidoc.Document.ActiveView is View3D;
        }
    }
}
