/*
 * Revit external command that asks the user to pick one element and hands it to
 * ExportPlane.Convert, which fills a JSON object with the element's layer colours and flattened
 * geometry. The command then writes that JSON to a fixed file path and shows a completion dialog.
 * Cancelling the pick ends the command with Cancelled and writes nothing.
 */
using System;
using System.Text;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace BelroVio
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DWG2SVG : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Element dwg = null;

            try
            {
                Reference dwgreference = commandData.Application.ActiveUIDocument.Selection.PickObject(ObjectType.Element, "选择DWG");
                dwg = doc.GetElement(dwgreference.ElementId);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }

            ExportPlane dwgplane = new ExportPlane(doc);
            var j = new JObject();
            {
                dwgplane.Convert(dwg, ref j);
            }
            // Any existing file at this path is overwritten, and JToken.ToString writes the JSON
            // indented.
            File.WriteAllText("D:/dwg.json", j.ToString());

            TaskDialog.Show("导出DWG", "Finished");
            return Result.Succeeded;
        }
    }
}
