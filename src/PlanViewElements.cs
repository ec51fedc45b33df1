/*
 * Collects a plan view's paper extent, line types, layers and entities grouped by Revit id, and
 * writes them as one JSON file. AddGroupedEntity fills the groups during export, and FlushData
 * then builds the whole JObject tree and serializes it. The constructor does not create the three
 * lists, so they must be assigned before either call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.UI;
using NorsavanDwgExplore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelroVio
{
    public class PlanViewElements
    {
        public BoundBox PaperSize;
        /// <summary>
        /// Entities that share one Revit id, kept in insertion order. The id is fixed at
        /// construction.
        /// </summary>
        public class GroupedEntities
        {
            private readonly string _RevitId;
            public string RevitId => _RevitId;
            private List<ExportedEntity> _lstEntities;
            public GroupedEntities(string strRevitId)
            {
                _RevitId = strRevitId;
                _lstEntities = new List<ExportedEntity>();
            }
            public void Add(ExportedEntity entity)
            {
                _lstEntities.Add(entity);
            }
            public int Count => _lstEntities.Count;
            public ExportedEntity this[int index] => _lstEntities[index];
        }

        public List<ExportedLineType> LstLineTypes;
        public List<ExportedLayer> LstLayers;
        public List<GroupedEntities> LstGroupedEntities;

        public PlanViewElements()
        {
            PaperSize = new BoundBox();
        }

        /// <summary>
        /// Line types and layers are written as objects keyed by list position ("0", "1", ...), not
        /// as arrays. Only the file write is inside the try, so an exception while building the
        /// tree reaches the caller. File.CreateText overwrites any existing file at the path.
        /// </summary>
        public bool FlushData(string strJsonFileFullPath)
        {
            var objRoot = new JObject();
            {
                var objPaperSize = new JObject
                {
                    {"Min_X", PaperSize.Min_X},
                    {"Min_Y", PaperSize.Min_Y},
                    {"Max_X", PaperSize.Max_X},
                    {"Max_Y", PaperSize.Max_Y}
                };
                var objFileInfo = new JObject
                {
                    {
                        "FileName", Path.GetFileNameWithoutExtension(strJsonFileFullPath)
                    },
                    {
                        "BoundBox", objPaperSize
                    }
                };
                objRoot.Add("FileInfo", objFileInfo);
            }
            var objLineType = new JObject();
            for (var i = 0; i < LstLineTypes.Count; i++)
            {
                var objDataOne = new JObject();
                var linetype = LstLineTypes[i];
                objDataOne.Add("Name", linetype.Name);
                objDataOne.Add("TotalLength", linetype.TotalLength);
                objDataOne.Add("Description", linetype.Description);
                objLineType.Add(i.ToString(), objDataOne);
            }
            objRoot.Add("LineTypes", objLineType);

            var objLayerSystem = new JObject();
            for (var i = 0; i < LstLayers.Count; i++)
            {
                var objDataOne = new JObject();
                var layer = LstLayers[i];
                objDataOne.Add("Name", layer.Name);
                objDataOne.Add("Enabled", layer.IsEnabled);
                // Written only when true, so a missing key means false.
                if (layer.IsZeroLayer)
                    objDataOne.Add("IsZeroLayer", true);
                objDataOne.Add("Frozen", layer.IsFrozen);
                objDataOne.Add("Locked", layer.IsLocked);
                objDataOne.Add("LineWeight", layer.LineWeight);
                objDataOne.Add("PlotEnabled", layer.IsPlotEnabled);
                objDataOne.Add("FrozenInNewViewport", layer.IsFrozenInNewViewport);
                objLayerSystem.Add(i.ToString(), objDataOne);
            }
            objRoot.Add("Layers", objLayerSystem);

            var objElements = new JObject();
            // Elements maps each Revit id to its entities, keyed by position within the group.
            // JObject.Add throws on a repeated key, and AddGroupedEntity keeps the ids unique.
            for (var i = 0; i < LstGroupedEntities.Count; i++)
            {
                var objGroupEntities = new JObject();
                for (var j = 0; j < LstGroupedEntities[i].Count; j++)
                {
                    var objDwgEleAll = new JObject();
                    var entity = LstGroupedEntities[i][j];
                    var objBoundBox = new JObject
                    {
                        {"Min_X", entity._BoundBox.Min_X},
                        {"Min_Y", entity._BoundBox.Min_Y},
                        {"Max_X", entity._BoundBox.Max_X},
                        {"Max_Y", entity._BoundBox.Max_Y}
                    };
                    var objProperty = new JObject
                    {
                        {"Type", entity._DwgType},
                        {"Layer", entity._DwgLayer},
                        {"LineType", entity._DwgLineType},
                        {"LineWeight", entity._DwgLineWeight},
                        {"Bound", objBoundBox}
                    };
                    objDwgEleAll.Add("P", objProperty);
                    
                    // Each geometry item holds the path at index 0, the fill at 1 and the stroke
                    // at 2. The fill is collected only when IsFillValued, and otherwise the Fill
                    // key is left out entirely.
                    var path = new JArray();
                    var strokes = new JArray();
                    var fill = entity._DwgGeo.IsFillValued ? new JArray() : null;
                    var count = entity._DwgGeo.Count;
                    for (var k = 0; k < count; k++)
                    {
                        var geo = entity._DwgGeo[k];
                        path.Add(geo[0]);
                        strokes.Add(geo[2]);
                        if (entity._DwgGeo.IsFillValued)
                            fill.Add(geo[1]);
                    }
                    var objGeo = new JObject
                    {
                        {"Path", path},
                        {"Stroke", strokes }
                    };
                    if (entity._DwgGeo.IsFillValued)
                        objGeo.Add("Fill", fill);
                    objDwgEleAll.Add("G", objGeo);
                    objGroupEntities.Add(j.ToString(), objDwgEleAll);
                }
                objElements.Add(LstGroupedEntities[i].RevitId, objGroupEntities);
            }
            objRoot.Add("Elements", objElements);
            try
            {
                using (TextWriter textWriter = File.CreateText(strJsonFileFullPath))
                {
                    // A default JsonSerializer writes the tree without indentation.
                    var serializer = new JsonSerializer();
                    serializer.Serialize(textWriter, objRoot);
                }
                return true;
            }
            catch (Exception exception)
            {
                TaskDialog.Show("materials Error In Output Json File", exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds the group by exact id match and appends a new one when it is missing, so groups
        /// keep first-appearance order. Example: adding ids A, B, A gives group A with two entities
        /// and group B with one. The lookup is a linear scan over the groups.
        /// </summary>
        public void AddGroupedEntity(string strRevitId, ExportedEntity entity)
        {
            int index = LstGroupedEntities.FindIndex(st => st.RevitId == strRevitId);
            if (index == -1)
            {
                LstGroupedEntities.Add(new GroupedEntities(strRevitId));
                index = LstGroupedEntities.Count - 1;
            }
            LstGroupedEntities[index].Add(entity);
        }
    }
}
