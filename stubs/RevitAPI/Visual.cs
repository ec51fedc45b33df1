// Stand-in for the Revit API (appearance assets and the application), written from what
// BelroVio calls. Not Autodesk's code.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType { Appearance }

    public enum AssetPropertyType
    {
        Unknown, Boolean, Integer, List, APT_UI,
        AssetTypeDistance, AssetTypeDouble, AssetTypeDoubleArray2d, AssetTypeDoubleArray3d,
        AssetTypeDoubleArray4d, AssetTypeDoubleArray4d44, AssetTypeString, Asset
    }

    public class AssetProperty
    {
        protected AssetProperty(string name, AssetPropertyType type) { Name = name; Type = type; }
        public string Name { get; }
        public AssetPropertyType Type { get; }
        /// <summary>Assets that feed this property, such as a texture for a colour.</summary>
        public List<AssetProperty> ConnectedProperties { get; } = new List<AssetProperty>();
        public int NumberOfConnectedProperties => ConnectedProperties.Count;
        public IList<AssetProperty> GetAllConnectedProperties() => ConnectedProperties.ToList();
    }

    /// <summary>A schema's set of properties; Name is the schema, such as GenericSchema.</summary>
    public class Asset : AssetProperty
    {
        private readonly List<AssetProperty> m_properties;
        public Asset(string name, string libraryName, params AssetProperty[] properties) : base(name, AssetPropertyType.Asset)
        {
            LibraryName = libraryName;
            m_properties = properties.ToList();
        }
        public string LibraryName { get; }
        public int Size => m_properties.Count;
        public AssetProperty this[int index] => m_properties[index];
    }

    public class AssetSet : List<Asset> { }

    public class AssetPropertyInteger : AssetProperty
    {
        public AssetPropertyInteger(string name, int value) : base(name, AssetPropertyType.Integer) { Value = value; }
        public int Value { get; }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        public AssetPropertyBoolean(string name, bool value) : base(name, AssetPropertyType.Boolean) { Value = value; }
        public bool Value { get; }
    }

    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value) : base(name, AssetPropertyType.AssetTypeString) { Value = value; }
        public string Value { get; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value) : base(name, AssetPropertyType.AssetTypeDouble) { Value = value; }
        public double Value { get; }
    }

    public class AssetPropertyDistance : AssetProperty
    {
        public AssetPropertyDistance(string name, double value, DisplayUnitType unit) : base(name, AssetPropertyType.AssetTypeDistance)
        {
            Value = value;
            DisplayUnitType = unit;
        }
        public double Value { get; }
        public DisplayUnitType DisplayUnitType { get; }
    }

    public class AssetPropertyDoubleArray2d : AssetProperty
    {
        public AssetPropertyDoubleArray2d(string name, double u, double v) : base(name, AssetPropertyType.AssetTypeDoubleArray2d)
        {
            Value = new DoubleArray { u, v };
        }
        public DoubleArray Value { get; }
    }

    public class AssetPropertyDoubleArray3d : AssetProperty
    {
        private readonly double[] m_values;
        public AssetPropertyDoubleArray3d(string name, double x, double y, double z) : base(name, AssetPropertyType.AssetTypeDoubleArray3d)
        {
            m_values = new[] { x, y, z };
        }
        public IList<double> GetValueAsDoubles() => m_values.ToList();
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private readonly double[] m_values;
        public AssetPropertyDoubleArray4d(string name, double r, double g, double b, double a) : base(name, AssetPropertyType.AssetTypeDoubleArray4d)
        {
            m_values = new[] { r, g, b, a };
        }
        public IList<double> GetValueAsDoubles() => m_values.ToList();
    }

    /// <summary>A 4x4 matrix, such as a texture's transform: its 16 values.</summary>
    public class AssetPropertyDoubleMatrix44 : AssetProperty
    {
        public AssetPropertyDoubleMatrix44(string name, params double[] values) : base(name, AssetPropertyType.AssetTypeDoubleArray4d44) { Value = new DoubleArray(values); }
        public DoubleArray Value { get; }
    }

    public class AssetPropertyList : AssetProperty
    {
        private readonly List<AssetProperty> m_values;
        public AssetPropertyList(string name, params AssetProperty[] values) : base(name, AssetPropertyType.List) { m_values = values.ToList(); }
        public IList<AssetProperty> GetValue() => m_values.ToList();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>
        /// Only the appearance set exists here and it starts empty, whereas Revit fills it from its
        /// installed material library.
        /// </summary>
        private readonly Dictionary<AssetType, AssetSet> m_assets = new Dictionary<AssetType, AssetSet> { { AssetType.Appearance, new AssetSet() } };
        /// <summary>The library's assets of that type; a host adds to the set.</summary>
        public AssetSet get_Assets(AssetType assetType) => m_assets[assetType];
    }

    public class ControlledApplication { }
}
