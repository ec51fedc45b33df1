// Stand-in for the NorsavanDwgExplore DWG reader. It reads the tab-separated drawing text that the
// Revit stand-in's Document.Export writes (paper, linetype, layer, entity and geo lines), not real
// DWG files. Only the members BelroVio calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NorsavanDwgExplore
{
    /// <summary>
    /// Reads a tab-separated text file line by line into paper bounds, linetypes, layers and
    /// entities, each "geo" line adding a [path, fill, stroke] item to the entity read last, then
    /// hands them out by index, with entity ids kept in a parallel list so that
    /// GetEntitysRevitId(i) matches GetEntityByIndex(i). ReadDwgFile returns false for a missing
    /// file, a line with too few fields, a value that does not parse, a "geo" line before any
    /// entity or an unknown first field. Blank lines are skipped.
    /// </summary>
    public class BoundBox
    {
        public double Min_X;
        public double Min_Y;
        public double Max_X;
        public double Max_Y;
    }

    public class ExportedLineType
    {
        public string Name;
        public double TotalLength;
        public string Description;
    }

    public class ExportedLayer
    {
        public string Name;
        public bool IsEnabled;
        public bool IsZeroLayer;
        public bool IsFrozen;
        public bool IsLocked;
        public int LineWeight;
        public bool IsPlotEnabled;
        public bool IsFrozenInNewViewport;
    }

    /// <summary>An entity's geometry items, each [path, fill, stroke].</summary>
    public class DwgGeometry : List<string[]>
    {
        public bool IsFillValued;
    }

    public class ExportedEntity
    {
        public BoundBox _BoundBox = new BoundBox();
        public string _DwgType;
        public string _DwgLayer;
        public string _DwgLineType;
        public int _DwgLineWeight;
        public DwgGeometry _DwgGeo = new DwgGeometry();
    }

    public class DataExporter
    {
        private BoundBox m_paper;
        private List<ExportedLineType> m_lineTypes = new List<ExportedLineType>();
        private List<ExportedLayer> m_layers = new List<ExportedLayer>();
        private List<ExportedEntity> m_entities = new List<ExportedEntity>();
        private List<string> m_entityIds = new List<string>();

        /// <summary>Replaces what was read before; false for a missing or unreadable file.</summary>
        public bool ReadDwgFile(string path)
        {
            m_paper = null;
            m_lineTypes = new List<ExportedLineType>();
            m_layers = new List<ExportedLayer>();
            m_entities = new List<ExportedEntity>();
            m_entityIds = new List<string>();
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Length == 0) continue;
                    string[] f = line.Split('\t');
                    switch (f[0])
                    {
                        case "paper":
                            m_paper = new BoundBox { Min_X = Number(f[1]), Min_Y = Number(f[2]), Max_X = Number(f[3]), Max_Y = Number(f[4]) };
                            break;
                        case "linetype":
                            m_lineTypes.Add(new ExportedLineType { Name = f[1], TotalLength = Number(f[2]), Description = f[3] });
                            break;
                        case "layer":
                            m_layers.Add(new ExportedLayer
                            {
                                Name = f[1], IsEnabled = bool.Parse(f[2]), IsZeroLayer = bool.Parse(f[3]), IsFrozen = bool.Parse(f[4]),
                                IsLocked = bool.Parse(f[5]), LineWeight = int.Parse(f[6], CultureInfo.InvariantCulture),
                                IsPlotEnabled = bool.Parse(f[7]), IsFrozenInNewViewport = bool.Parse(f[8])
                            });
                            break;
                        case "entity":
                            m_entityIds.Add(f[1]);
                            m_entities.Add(new ExportedEntity
                            {
                                _DwgType = f[2], _DwgLayer = f[3], _DwgLineType = f[4], _DwgLineWeight = int.Parse(f[5], CultureInfo.InvariantCulture),
                                _BoundBox = new BoundBox { Min_X = Number(f[6]), Min_Y = Number(f[7]), Max_X = Number(f[8]), Max_Y = Number(f[9]) },
                                _DwgGeo = new DwgGeometry { IsFillValued = bool.Parse(f[10]) }
                            });
                            break;
                        case "geo":
                            m_entities[m_entities.Count - 1]._DwgGeo.Add(new[] { f[1], f[2], f[3] });
                            break;
                        default:
                            return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        public int GetLineTypeCount() => m_lineTypes.Count;
        public int GetLayerCount() => m_layers.Count;
        public int GetEntityCount() => m_entities.Count;

        public bool GetLineTypeByIndex(int index, ref ExportedLineType lineType) => Get(m_lineTypes, index, ref lineType);
        public bool GetLayerByIndex(int index, ref ExportedLayer layer) => Get(m_layers, index, ref layer);
        public bool GetEntityByIndex(int index, ref ExportedEntity entity) => Get(m_entities, index, ref entity);

        /// <summary>The id of the Revit element that the entity was drawn for; empty out of range.</summary>
        public string GetEntitysRevitId(int index) => index >= 0 && index < m_entityIds.Count ? m_entityIds[index] : string.Empty;

        /// <summary>False when the file held no paper size.</summary>
        public bool GetPaperSize(ref BoundBox paperSize)
        {
            if (m_paper == null) return false;
            paperSize = m_paper;
            return true;
        }

        private static bool Get<T>(List<T> items, int index, ref T item)
        {
            if (index < 0 || index >= items.Count) return false;
            item = items[index];
            return true;
        }
    }
}
