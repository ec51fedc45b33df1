// Stand-in for the Revit API (Autodesk.Revit.UI, attributes and exceptions), written from what
// BelroVio calls. Dialogs print to standard output and read choices and picks from standard input.
// Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        public AddInId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class Reference
    {
        public Reference(ElementId elementId) { ElementId = elementId; }
        public ElementId ElementId { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, Face, Edge, PointOnElement }

    public class Selection
    {
        private readonly Document m_document;
        internal Selection(Document document) { m_document = document; }

        /// <summary>Prints the prompt and reads an element id; an empty line or the end of input cancels.</summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            // objectType is ignored here, so any id the document resolves is accepted; Revit
            // limits the pick to the given object type.
            while (true)
            {
                Console.WriteLine(statusPrompt);
                string line = Console.In.ReadLine();
                if (string.IsNullOrWhiteSpace(line)) throw new Exceptions.OperationCanceledException("The pick was canceled.");
                if (int.TryParse(line.Trim(), out int id) && m_document.GetElement(new ElementId(id)) != null)
                    return new Reference(new ElementId(id));
            }
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public class ElementSet { }
    public class CategorySet { }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public enum TaskDialogCommandLinkId { None = 0, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    /// <summary>Prints itself; with command links it reads the chosen link's number, and an empty line or the end of input closes it.</summary>
    public class TaskDialog
    {
        private readonly SortedDictionary<int, string> m_links = new SortedDictionary<int, string>();

        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string text) { m_links[(int)id - 1000] = text; }

        public TaskDialogResult Show()
        {
            Console.WriteLine("== " + Title + " ==");
            if (!string.IsNullOrEmpty(MainInstruction)) Console.WriteLine(MainInstruction);
            if (!string.IsNullOrEmpty(MainContent)) Console.WriteLine(MainContent);
            foreach (var link in m_links) Console.WriteLine("  [" + link.Key + "] " + link.Value);
            if (!string.IsNullOrEmpty(FooterText)) Console.WriteLine(FooterText);
            if (m_links.Count == 0) return TaskDialogResult.Close;
            string line = Console.In.ReadLine();
            return int.TryParse(line?.Trim(), out int choice) && m_links.ContainsKey(choice) ? (TaskDialogResult)(choice + 1000) : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
            => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }

    public class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; }
        public string Name { get; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { ClassName = data.ClassName; }
        public string ClassName { get; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData is PushButtonData data ? new PushButton(data) : new RibbonItem(itemData);
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// This does nothing in this stub, so Items never shows a separator; Revit's AddSeparator
        /// puts one on the panel.
        /// </summary>
        public void AddSeparator() { }

        /// <summary>
        /// Both items are added as ordinary items of the panel here, whereas Revit stacks them one
        /// above the other in a single slot.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };
    }

    public class UIControlledApplication
    {
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel(panelName);
            Panels.Add(panel);
            return panel;
        }
    }
}
