/*
 * Holds export-wide naming constants plus the runtime folders and settings set up once per export.
 * InitConfig creates a fresh temporary output tree and reads three settings from an INI file next
 * to the add-in, falling back to built-in defaults. It then initializes the material converter.
 * When the INI is missing, it asks the user whether to continue, cancel, or cancel and write the
 * defaults out. The static properties stay null until InitConfig has run.
 */
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Reflection;
using Autodesk.Revit.UI;
using static BelroVio.MaterialTree;

namespace BelroVio
{
    public static class ConfigString
    {
        #region Config File

        /// <summary>
        /// Looked up in the add-in's own directory, not the working directory.
        /// </summary>
        private const string ConfigFileName = "BelroVio.ini";

        #endregion // Config File

        #region Json Element Define
        // Json Config Define
        public const string ElementSolnoTecGroup = "LANBERENSolnotec";
        public const string ElementModelGroupIds = "LANBERENSolnotec_GroupMember";
        public const string ElementCompoundStructure = "LANBERENSolnotec_CompoundStructure";
        // Json Element Define
        public const string ElementId = "LANBERENSolnotec_ElementId";
        public const string ElementName = "LANBERENSolnotec_ElementName";
        public const string ElementCategory = "LANBERENSolnotec_ElementCategory";
        public const string ElementType = "LANBERENSolnotec_ElementType";
        public const string ElementBoundingBox = "LANBERENSolnotec_ElementBoundingBox";
        public const string ElementMatrix = "LANBERENSolnotec_ElementMatrix";
        #endregion // Json Element Define

        #region Extern FolderPath

        public const string CompressionName = ".zip";
        public const string ComponentFolderName = "components";
        public const string GeometrieFolderName = "geometrie";
        public const string MaterialFolderName = "materials";
        /// <summary>
        /// These two folder names stay private; callers get the full paths through TextureDir and
        /// PlanViewDir.
        /// </summary>
        private const string TextureFolderName = "Texture";
        private const string PlanViewFolderName = "PlanViews";

        #endregion // Extern FolderPath

        #region Export Limit Count

        public const int GeomNumPerFile = 1000;
        public const int CompNumPerFile = 10000;
        public const int MaterNumPerFile = 10000;

        #endregion // Export Limit Count

        #region Family Define Name

        public const string SDefineNameTransparency = "SOLNOTEC_transparency";
        public const string SDefineNameSurfaceColor = "SOLNOTEC_surceface_color";
        public const string SDefineMaterialName = "SOLNOTEC_materialName";
        public const string SDefineMaterialId = "SOLNOTEC_materialId";

        #endregion // Family Define Name

        #region Properties

        /// <summary>
        /// Set only by InitConfig, and each call points them at a new temporary folder.
        /// </summary>
        public static string ComponentDir { get; private set; }
        public static string GeometrieDir { get; private set; }
        public static string MaterialDir { get; private set; }
        public static string TextureDir { get; private set; }
        public static string PlanViewDir { get; private set; }
        public static string TmpOutputDir { get; private set; }

        public static string FamilyParaPrelude { get; private set; }
        public static string AutodeskMaterialPath { get; private set; }
        public static string DefaultMaterialLib { get; private set; }

        public static string JsonFilePath { get; private set; }
        /// <summary>
        /// The only property with a public setter; InitConfig resets it to an empty string on every
        /// run.
        /// </summary>
        public static string JsonFileName { get; set; }

        #endregion // Properties

        #region Public & Libs Data Function

        public static bool InitConfig()
        {
            // temp output folder  
            DefaultMaterialLib = "1\\Mats";
            JsonFileName = "";

            // A new GUID per call keeps runs from sharing or overwriting each other's output. The
            // folders are created before the config check, so they exist even when InitConfig
            // returns false.
            TmpOutputDir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            ComponentDir = Directory.CreateDirectory(Path.Combine(TmpOutputDir, ComponentFolderName)).FullName;
            GeometrieDir = Directory.CreateDirectory(Path.Combine(TmpOutputDir, GeometrieFolderName)).FullName;
            MaterialDir = Directory.CreateDirectory(Path.Combine(TmpOutputDir, MaterialFolderName)).FullName;
            TextureDir = Directory.CreateDirectory(Path.Combine(TmpOutputDir, TextureFolderName)).FullName;
            PlanViewDir = Directory.CreateDirectory(Path.Combine(TmpOutputDir, PlanViewFolderName)).FullName;

            string strModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string strConfigPath = Path.Combine(strModulePath, ConfigFileName);

            // One 256-character buffer is reused for all three reads; GetPrivateProfileString
            // overwrites it each time and truncates any longer value to fit.
            StringBuilder stringBuilder = new StringBuilder(256);

            // When the file or key is missing, the third argument is copied in as the value, which
            // is how the defaults take effect.
            NativeMethods.GetPrivateProfileString("UserData", "JsonFilePath", "D:\\workspace\\SOLNOTECViewer", stringBuilder, stringBuilder.Capacity, strConfigPath);
            JsonFilePath = stringBuilder.ToString().Trim();

            NativeMethods.GetPrivateProfileString("SystemData", "FamilyParaPrelude", "FamilyPara-", stringBuilder, stringBuilder.Capacity, strConfigPath);
            FamilyParaPrelude = stringBuilder.ToString().Trim();

            NativeMethods.GetPrivateProfileString("SystemData", "AutodeskMaterialPath", @"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures", stringBuilder, stringBuilder.Capacity, strConfigPath);
            AutodeskMaterialPath = stringBuilder.ToString().Trim();

            // Runs whether or not the INI exists.
            MaterialStringConverter.InitMaterialConverter();

            // The dialog appears only when the file is absent; a present file with missing keys
            // silently uses the defaults.
            if (!File.Exists(strConfigPath))
            {
                // 未找到用户配置文件
                TaskDialog dialog = new TaskDialog("注意");
                dialog.MainInstruction = "配置文件未找到。";
                dialog.MainContent = "在位置" + strConfigPath + "未找到配置文件\n如果继续接下来将按默认配置导出。";
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "继续本次操作");
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "取消本次操作");
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "取消本次操作并为我创建一个默认配置文件");
                dialog.FooterText = "<a href=\"http://solnotec.example\">更多信息</a>";
                var dialog_result = dialog.Show();
                switch (dialog_result)
                {
                    case TaskDialogResult.CommandLink1:
                        // Continue with the default values already loaded.
                        return true;
                    case TaskDialogResult.CommandLink2:
                        return false;
                    case TaskDialogResult.CommandLink3:
                        // Writes the current default values so the next run finds a complete file,
                        // but this run still stops.
                        NativeMethods.WritePrivateProfileString("UserData", "JsonFilePath", JsonFilePath, strConfigPath);
                        NativeMethods.WritePrivateProfileString("SystemData", "FamilyParaPrelude", FamilyParaPrelude, strConfigPath);
                        NativeMethods.WritePrivateProfileString("SystemData", "AutodeskMaterialPath", AutodeskMaterialPath, strConfigPath);
                        return false;
                    default:
                        break;
                }

                // Closing the dialog without a choice also cancels.
                return false;
            }

            return true;
        }

        #endregion // Public & Libs Data Function
    }
}
