/*
 * Revit external application that, on startup, builds a ribbon panel with one large export button
 * and a stacked pair of help and about buttons. Each button is bound by full type name to a
 * command class in this same assembly. Button icons are loaded from embedded resources and are
 * left empty if a resource cannot be read. Shutdown runs the event-unregister hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelroVio
{
    #region app

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class App : IExternalApplication
    {
        #region data

        /// <summary>
        /// Ourselves as application.
        /// </summary>
        static AddInId m_appId = new AddInId(
          new Guid("950ABA1D-36DD-4DFD-8702-D92151D7EB64"));

        /// <summary>
        /// Location of this add-in's DLL; Revit combines it with each button's class name to load
        /// that command when the button is clicked.
        /// </summary>
        static string ExecutingAssemblyPath
          = Assembly.GetExecutingAssembly().Location;

        #endregion // data

        #region Implementation of IExternalApplication

        public Result OnStartup(UIControlledApplication application)
        {
            AddMenu(application);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            RemoveAppDocEvents();
            return Result.Succeeded;
        }
        #endregion // Implementation of IExternalApplication

        #region Get Icons From Resource

        /// <summary>
        /// Builds the manifest name as "&lt;assembly name&gt;.Resources.&lt;name&gt;". Any failure
        /// returns null, including a missing resource, whose null stream BitmapFrame.Create
        /// rejects, so the button simply has no icon and startup does not abort.
        /// </summary>
        private static BitmapSource GetEmbeddedImage(string name)
        {
            try
            {
                Assembly a = Assembly.GetExecutingAssembly();
                Stream s = a.GetManifestResourceStream(
                  string.Format("{0}.Resources.{1}",
                    a.GetName().Name.ToString(), name));
                return BitmapFrame.Create(s);
            }
            catch
            {
                return null;
            }
        }

        #endregion // Get Icons From Resource

        #region Add Menu

        private void AddMenu(UIControlledApplication app)
        {
            // With no tab name given, the panel is placed on the Add-Ins tab.
            RibbonPanel ribbonPanel = app.CreateRibbonPanel("Model Export");
            PushButtonData exportCmd = new PushButtonData("Export", "导出模型", ExecutingAssemblyPath, "BelroVio.ExportCmd");
            RibbonItem ri = ribbonPanel.AddItem(exportCmd);

            // set available method
            var btn = ri as PushButton;
            btn.Image = GetEmbeddedImage("solnotecRevit-16.png");
            btn.LargeImage = GetEmbeddedImage("solnotecRevit-32.png");
            // The availability class is the command class itself, so that class must also decide
            // when the button is enabled.
            btn.AvailabilityClassName = "BelroVio.ExportCmd";

            ribbonPanel.AddSeparator();
            RibbonItemData helpCmd = new PushButtonData("Help", "帮助", ExecutingAssemblyPath, "BelroVio.ExportHelp");
            RibbonItemData aboutCmd = new PushButtonData("About", "关于", ExecutingAssemblyPath, "BelroVio.ExportAbout");
            // Stacking two items returns a two-element list in the same order, which the indexing
            // below relies on.
            IList<RibbonItem> ribbonItem = ribbonPanel.AddStackedItems(helpCmd, aboutCmd);

            // set available method
            var help_btn = ribbonItem[0] as PushButton;
            var about_btn = ribbonItem[1] as PushButton;
            help_btn.AvailabilityClassName = "BelroVio.ExportHelp";
            about_btn.AvailabilityClassName = "BelroVio.ExportAbout";
        }

        #endregion // Add Menu

        #region Regist Events

        /// <summary>
        /// Register all application-wide events.
        /// </summary>
        void AddAppDocEvents(Autodesk.Revit.ApplicationServices.ControlledApplication app)
        {
            // RemoveAppDocEvents() must be called in OnShutdown!
        }

        /// <summary>
        /// Unregister all application-wide events.
        /// </summary>
        void RemoveAppDocEvents()
        {

        }

        #endregion // Regist Events
    }

    #endregion // app
}
