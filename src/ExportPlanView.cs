/*
 * Exports every printable plan view of the document to DWG in ConfigString.PlanViewDir, then reads
 * each DWG back through DataExporter and writes a JSON file beside it. The JSON holds the line
 * types, layers, entities grouped by Revit id, and the paper size. Export builds the view list
 * first, then for each view runs the Revit export, converts the result and deletes the DWG and PCP
 * files. It returns false only when no printable plan view exists; the results of the per-view
 * steps are not checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;

using NorsavanDwgExplore;

namespace BelroVio
{
    class ExportPlanView
    {
        private Document m_doc;

        /// <summary>
        /// Pairs of view id and display name, rebuilt by each InitPlanViewList call and indexed by
        /// RunRevitExportCmd.
        /// </summary>
        private List<KeyValuePair<ElementId, string>> m_lstPlanViews;

        private DataExporter m_DwgExporter;
        private readonly DWGExportOptions m_dwgOptions;
        public ExportPlanView(Document document)
        {
            m_doc = document;
            m_dwgOptions = new DWGExportOptions();
            m_dwgOptions.FileVersion = ACADVersion.R2018;
            m_DwgExporter = new DataExporter();
        }

        private bool InitPlanViewList()
        {
            m_lstPlanViews = new List<KeyValuePair<ElementId, string>>();

            ICollection<Element> lstPlanView = new FilteredElementCollector(m_doc).OfClass(typeof(ViewPlan)).ToElements();
            foreach (Element elemView in lstPlanView)
            {
                ViewPlan viewPlan = elemView as ViewPlan;
                // Only printable views are kept; a FloorPlan named Level 1 is listed as "FloorPlan
                // - Level 1".
                if (viewPlan.CanBePrinted)
                {
                    string strViewName = string.Format("{0} - {1}", Enum.GetName(typeof(ViewType), viewPlan.ViewType), elemView.Name);
                    m_lstPlanViews.Add(new KeyValuePair<ElementId, string>(viewPlan.Id, strViewName));
                }
            }
            return m_lstPlanViews.Count > 0;
        }
        
        private string RunRevitExportCmd(int index)
        {
            string strExportName = m_lstPlanViews[index].Value;
            // The returned name has no extension and is what Export later joins with the
            // directory; an empty string signals a failed export.
            return m_doc.Export(ConfigString.PlanViewDir, strExportName, new List<ElementId>(1) { m_lstPlanViews[index].Key }, m_dwgOptions) ? strExportName : string.Empty;
        }

        private List<string> GetExportedDwgFile()
        {
            List<string> lstExportedFiles = new List<string>(m_lstPlanViews.Count);
            DirectoryInfo dInfo = new DirectoryInfo(ConfigString.PlanViewDir);
            foreach (FileInfo file in dInfo.GetFiles())
            {
                if (file.Extension == ".dwg")
                    lstExportedFiles.Add(file.FullName);
            }
            return lstExportedFiles;
        }

        public bool Export()
        {
            if (InitPlanViewList())
            {
                for (int i = 0; i < m_lstPlanViews.Count; i++)
                {
                    string exportedFile = RunRevitExportCmd(i);
                    // DwgData2Json and DeleteIntermediateFiles each append their own extension to
                    // this path.
                    exportedFile = Path.Combine(ConfigString.PlanViewDir, exportedFile);
                    DwgData2Json(exportedFile);
                    DeleteIntermediateFiles(exportedFile);
                }
            }
            else
                return false;

            return true;
        }

        private bool DwgData2Json(string strFilePath)
        {
            bool bValid = false;
            PlanViewElements pElements = new PlanViewElements();

            // bValid is overwritten by each read, so after the loops it reflects only
            // GetPaperSize; a failed line type, layer or entity read just drops that item.
            bValid = m_DwgExporter.ReadDwgFile(strFilePath + ".dwg");
            if ( bValid )
            {
                int nCount = m_DwgExporter.GetLineTypeCount();
                pElements.LstLineTypes = new List<ExportedLineType>(nCount);
                for (int i = 0; i < nCount; i++)
                {
                    ExportedLineType lineType = new ExportedLineType();
                    bValid = m_DwgExporter.GetLineTypeByIndex(i, ref lineType);
                    if (bValid)
                        pElements.LstLineTypes.Add(lineType);
                }

                nCount = m_DwgExporter.GetLayerCount();
                pElements.LstLayers = new List<ExportedLayer>(nCount);
                for (int i = 0; i < nCount; i++)
                {
                    ExportedLayer exportLayer = new ExportedLayer();
                    bValid = m_DwgExporter.GetLayerByIndex(i, ref exportLayer);
                    if (bValid)
                        pElements.LstLayers.Add(exportLayer);
                }

                nCount = m_DwgExporter.GetEntityCount();
                pElements.LstGroupedEntities = new List<PlanViewElements.GroupedEntities>();
                for (int i = 0; i < nCount; i++)
                {
                    // The Revit id is read alongside each entity so AddGroupedEntity can group
                    // entities by that id.
                    string refId = m_DwgExporter.GetEntitysRevitId(i);
                    ExportedEntity exportEntity = new ExportedEntity();
                    bValid = m_DwgExporter.GetEntityByIndex(i, ref exportEntity);
                    if (bValid)
                        pElements.AddGroupedEntity(refId, exportEntity);
                }

                bValid = m_DwgExporter.GetPaperSize(ref pElements.PaperSize);
            }

            if ( bValid )
            {
                string strDirectory = Path.GetDirectoryName(strFilePath);
                // Leading hyphens are trimmed from the file name only, e.g. "-Level 1" becomes
                // "Level 1", before .json is appended.
                strFilePath = Path.GetFileName(strFilePath).TrimStart(new char[] { '-' });
                strFilePath = Path.Combine(strDirectory, strFilePath);
                pElements.FlushData(strFilePath + ".json");                
            }

            // Returns true even when no JSON was written.
            return true;
        }

        private bool DeleteIntermediateFiles(string strFilePath)
        {
            // File.Delete raises no error for a missing file, so an export with no .pcp file still
            // passes.
            File.Delete(strFilePath + ".dwg");
            File.Delete(strFilePath + ".pcp");
            return true;
        }
    }
}
