/*
 * Translates a property name written for the generic material schema into the matching property
 * name of another material schema, chosen by the prefix of that schema's name.
 * InitMaterialConverter fills two shared static tables: a prefix list that maps each schema prefix
 * to a slot number, and an array of per-slot pair lists keyed by generic property name. Convert
 * resolves the slot through SchemaIndex, then looks the key up in that slot's list. It returns an
 * empty string when the schema, the key or the mapped name is missing. InitMaterialConverter must
 * run before any call to Convert.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelroVio;
namespace BelroVio
{
    public partial class MaterialTree
    {
    /// <summary>
    /// Nested inside MaterialTree; all of its state and behavior is static and is filled in by
    /// InitMaterialConverter.
    /// </summary>
    internal class MaterialStringConverter
    {
        /// <summary>
        /// Indexed by the slot number stored in _lstIndex; each pair holds a generic property name
        /// as key and the schema-specific name as value, where an empty value means the schema has
        /// no counterpart.
        /// </summary>
        static List<KeyValuePair<string, string>>[] _lst;
        /// <summary>
        /// Maps a schema-name prefix to its slot in _lst; SchemaIndex returns the stored slot
        /// number, not the position in this list.
        /// </summary>
        static List<KeyValuePair<string, int>> _lstIndex;
        /// <summary>
        /// An empty result can mean an unknown schema, a key absent from the slot, or a key mapped
        /// to empty, and the return value alone does not tell these apart. Example:
        /// Convert("MetallicPaintSchema", "generic_diffuse") resolves slot 9 and returns
        /// "metallicpaint_base_color".
        /// </summary>
        public static string Convert(string strSchema, string strKey)
        {
            // Requires InitMaterialConverter to have run; until then _lstIndex and _lst are null
            // and the lookups throw.
            int cx = SchemaIndex(strSchema);
            // An unmatched schema is passed, with a fixed message and the schema name, to
            // ExportMonitor.AddAdditionInfo before falling back to an empty string.
            if (cx == -1)
            {
                ExportMonitor.AddAdditionInfo("未知的材质类别", strSchema);
                return "";
            }
            // Exact, case-sensitive key comparison; if a key appeared twice in one slot, the first
            // pair would be used.
            int ipx = _lst[cx].FindIndex(st => st.Key == strKey);
            // Keys such as common_Tint_color exist only in the Concrete and Glazing slots, so for
            // other schemas they take the empty branch.
            if (ipx!=-1)
                return _lst[cx][ipx].Value;
            else
                return "";
        }



        /// <summary>
        /// Matches by prefix and returns the mapped slot, or -1 when no prefix fits.
        /// </summary>
        static int SchemaIndex(string strSchema)
        {
            // The longest prefix wins, so "DecalAppearance..." resolves to slot 3 and not to
            // "Decal"'s slot 2, and "MetallicPaint..." to slot 9 and not to "Metal"'s slot 8.
            int ip = -1;
            // A match replaces the current best only if it is strictly longer, so between
            // equal-length prefixes the earlier entry would stay; StartsWith with a string
            // argument is case-sensitive, so a lower-case "metal" matches no prefix.
            for (int i = 0; i < _lstIndex.Count; i++)
                if (strSchema.StartsWith(_lstIndex[i].Key) && (ip == -1 || _lstIndex[i].Key.Length > _lstIndex[ip].Key.Length))
                    ip = i;
            // Up to here ip is a position in _lstIndex; this swaps it for the slot number stored
            // with that prefix, which is what indexes _lst.
            if (ip != -1)
                ip = _lstIndex[ip].Value;
            return ip;
        }
        /// <summary>
        /// Rebuilds both tables from scratch, so a second call discards the earlier lists. Each
        /// prefix is added right before its slot's list, keeping prefix position i and _lst[i] in
        /// step, though lookup relies only on the stored slot number.
        /// </summary>
        public static void InitMaterialConverter()
        {

            // 21 slots, numbered 0 to 20; adding a schema needs a larger array size here and on
            // the next line, or assigning _lst[21] throws IndexOutOfRangeException.
            _lstIndex = new List<KeyValuePair<string, int>>(21);
            _lst = new List<KeyValuePair<string, string>>[21];


            // Every slot list uses the same eight generic property names as keys, so Convert
            // accepts one key set for all schemas; only Concrete and Glazing add
            // common_Tint_color.
            _lstIndex.Add(new KeyValuePair<string, int>("Ceramic", 0));
            // Ceramic has no counterpart for the self-illumination filter map or the diffuse map,
            // so both give empty, while the bump keys map to the unprefixed bump_amount and
            // bump_map.
            _lst[0] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "ceramic_color"), new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "ceramic_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "ceramic_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "ceramic_transparency")};
            _lstIndex.Add(new KeyValuePair<string, int>("Concrete", 1));
            // Concrete maps common_Tint_color to itself, and both generic_diffuse and
            // generic_diffuse_map resolve to concrete_color.
            _lst[1] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "concrete_color"), new KeyValuePair<string, string>("common_Tint_color", "common_Tint_color"), new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "concrete_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "concrete_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "concrete_bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "concrete_color")
                , new KeyValuePair<string, string>("generic_transparency", "concrete_transparency") };
            // Slot 2 catches schemas that start with Decal but not with DecalAppearance.
            _lstIndex.Add(new KeyValuePair<string, int>("Decal", 2));
            // Every value is empty, so any lookup for such a schema returns an empty string, the
            // same result as an unknown key.
            _lst[2] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "")
                , new KeyValuePair<string, string>("generic_bump_amount", "")
                , new KeyValuePair<string, string>("generic_bump_map", "")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "") };
            _lstIndex.Add(new KeyValuePair<string, int>("DecalAppearance", 3));
            // Along with slot 4, the only table that maps generic_self_illum_filter_map to a real
            // name; every other slot leaves it empty.
            _lst[3] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "decApp_self_illum_filter_map")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "decApp_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "decApp_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "decApp_bump_ammount")
                , new KeyValuePair<string, string>("generic_bump_map", "decApp_bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "decApp_diffuse")
                , new KeyValuePair<string, string>("generic_transparency", "decApp_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Generic", 4));
            // Maps each key to itself except generic_diffuse_map, which shares generic_diffuse
            // with the color, so Convert("GenericSchema", "generic_diffuse_map") returns
            // "generic_diffuse".
            _lst[4] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "generic_diffuse")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "generic_self_illum_filter_map")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "generic_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "generic_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "generic_bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "generic_bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "generic_diffuse")
                , new KeyValuePair<string, string>("generic_transparency", "generic_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Glazing", 5));
            // Glazing maps the color to refr_color and the diffuse map to transmittance_map, has
            // no bump counterparts, and is the second slot carrying common_Tint_color.
            _lst[5] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "refr_color")
                , new KeyValuePair<string, string>("common_Tint_color", "common_Tint_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "glazing_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "glazing_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "")
                , new KeyValuePair<string, string>("generic_bump_map", "")
                , new KeyValuePair<string, string>("generic_diffuse_map", "transmittance_map")
                , new KeyValuePair<string, string>("generic_transparency", "glazing_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Hardwood", 6));
            // The bump keys map to the imperfections amount and shader rather than to bump names,
            // and both the color and the diffuse map resolve to hardwood_color.
            _lst[6] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "hardwood_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "hardwood_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "hardwood_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "hardwood_imperfections_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "hardwood_imperfections_shader")
                , new KeyValuePair<string, string>("generic_diffuse_map", "hardwood_color")
                , new KeyValuePair<string, string>("generic_transparency", "hardwood_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("MasonryCMU", 7));
            // The bump keys map to the pattern height and pattern map; the color and the diffuse
            // map both resolve to masonrycmu_color.
            _lst[7] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "masonrycmu_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "masonrycmu_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "masonrycmu_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "masonrycmu_pattern_height")
                , new KeyValuePair<string, string>("generic_bump_map", "masonrycmu_pattern_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "masonrycmu_color")
                , new KeyValuePair<string, string>("generic_transparency", "masonrycmu_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Metal", 8));
            // The diffuse map goes to diffuse_asset, kept apart from diffuse_color, which answers
            // the color key.
            _lst[8] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "diffuse_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "metal_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "metal_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "metal_pattern_height")
                , new KeyValuePair<string, string>("generic_bump_map", "metal_pattern_shader")
                , new KeyValuePair<string, string>("generic_diffuse_map", "diffuse_asset")
                , new KeyValuePair<string, string>("generic_transparency", "metal_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("MetallicPaint", 9));
            // The color maps to metallicpaint_base_color and the diffuse map to the unprefixed
            // name diffuse.
            _lst[9] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "metallicpaint_base_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "metallicpaint_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "metallicpaint_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "diffuse")
                , new KeyValuePair<string, string>("generic_transparency", "metallicpaint_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Mirror", 10));
            // Mirror has a bump amount but no bump map or diffuse map, and mirror_tintcolor
            // answers the generic_diffuse key.
            _lst[10] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "mirror_tintcolor")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "mirror_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "mirror_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "mirror_bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "mirror_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PlasticVinyl", 11));
            // Transparency maps to the unprefixed name transparency, as it also does in the
            // PrismTransparent and Water slots.
            _lst[11] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "plasticvinyl_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "plasticvinyl_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "plasticvinyl_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "plasticvinyl_bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "plasticvinyl_pattern_map")
                , new KeyValuePair<string, string>("generic_transparency", "transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PrismLayered", 12));
            // Slots 12 to 15 all answer the bump keys with bump_amount and bump_map_asset;
            // PrismLayered and PrismMetal also map the diffuse map to diffuse_map.
            _lst[12] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "diffuse_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "prism_layered_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "prism_layered_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "diffuse_map")
                , new KeyValuePair<string, string>("generic_transparency", "prism_layered_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PrismMetal", 13));
            _lst[13] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "diffuse_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "prism_metal_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "prism_metal_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "diffuse_map")
                , new KeyValuePair<string, string>("generic_transparency", "prism_metal_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PrismOpaque", 14));
            // PrismOpaque takes opaque_albedo for the color and has no diffuse-map counterpart.
            _lst[14] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "opaque_albedo")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "prism_opaque_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "prism_opaque_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "prism_opaque_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PrismTransparent", 15));
            // PrismTransparent uses transparent_color for the color and the unprefixed
            // transparency name.
            _lst[15] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "transparent_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "prism_transparent_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "prism_transparent_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("PrismWood", 16));
            // All values are empty, as in the Decal slot, so lookups for PrismWood schemas only
            // ever return empty strings.
            _lst[16] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "")
                , new KeyValuePair<string, string>("generic_bump_amount", "")
                , new KeyValuePair<string, string>("generic_bump_map", "")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "") };
            _lstIndex.Add(new KeyValuePair<string, int>("SolidGlass", 17));
            // SolidGlass uses its own prefixed bump names and has no diffuse-map counterpart.
            _lst[17] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "diffuse_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "solidglass_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "solidglass_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "solidglass_bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "solidglass_bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "solidglass_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Stone", 18));
            // Stone shares the unprefixed bump_amount and bump_map with Ceramic and has no
            // diffuse-map counterpart.
            _lst[18] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "stone_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "stone_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "stone_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "stone_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("WallPaint", 19));
            // WallPaint has no diffuse-map counterpart; its bump keys match the Prism slots.
            _lst[19] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "wallpaint_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "wallpaint_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "wallpaint_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "wallpaint_transparency") };
            _lstIndex.Add(new KeyValuePair<string, int>("Water", 20));
            // Slot 20 is the highest index the 21-element array allows.
            _lst[20] = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("generic_diffuse", "diffuse_color")
                , new KeyValuePair<string, string>("generic_self_illum_filter_map", "")
                , new KeyValuePair<string, string>("generic_self_illum_color_temperature", "water_self_illum_color_temperature")
                , new KeyValuePair<string, string>("generic_self_illum_luminance", "water_self_illum_luminance")
                , new KeyValuePair<string, string>("generic_bump_amount", "bump_amount")
                , new KeyValuePair<string, string>("generic_bump_map", "bump_map_asset")
                , new KeyValuePair<string, string>("generic_diffuse_map", "")
                , new KeyValuePair<string, string>("generic_transparency", "transparency") };
        }
        /// <summary>
        /// Private, so no code outside this class can create an instance; Convert and
        /// InitMaterialConverter are called statically.
        /// </summary>
        private MaterialStringConverter()
        {
        }
    }
    }
}
