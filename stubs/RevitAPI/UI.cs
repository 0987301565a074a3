// Stand-in for the Revit API (Autodesk.Revit.UI and .UI.Selection, RevitAPIUI.dll): Revit is the host program and is not on
// these machines. Ribbon items are kept in lists, TaskDialog prints to the console and returns its default result, and
// ExternalEvent.Raise runs its handler at once with the last UIApplication made.
// Members whose type is a WPF type keep it in an object field, so these classes also load where WPF does not run (Mono).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public class UIApplication
    {
        internal static UIApplication current;

        public UIApplication(ApplicationServices.Application application)
        {
            Application = application;
            current = this;
        }
        public ApplicationServices.Application Application { get; }
        // The active document and the dockable panes belong to the session, so every UIApplication made on the application sees them.
        public UIDocument ActiveUIDocument => Application.activeUIDocument;
        /// <summary>
        /// This is always IntPtr.Zero in this stub, whereas Revit returns the handle of its main
        /// window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
        // Stand-in for the user opening a model in Revit's window: it becomes the active document.
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Application.activeUIDocument = new UIDocument(Application.OpenDocumentFile(fileName)) { application = this };
            return ActiveUIDocument;
        }
        public DockablePane GetDockablePane(DockablePaneId id)
        {
            if (!Application.panes.TryGetValue(id, out var pane))
                throw new Exceptions.InvalidOperationException("No dockable pane has been registered with this id.");
            return pane;
        }
    }

    public class UIDocument
    {
        internal UIApplication application;
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public UIApplication Application => application ?? UIApplication.current;
        public Selection.Selection Selection => new Selection.Selection(Document);
        public View ActiveView => Document.ActiveView;
    }

    public class UIControlledApplication
    {
        // Stand-in constructor: Revit makes this object itself before it calls IExternalApplication.OnStartup.
        public UIControlledApplication(UIApplication uiApplication) { UIApplication = uiApplication; }
        internal UIApplication UIApplication { get; }
        /// <summary>
        /// This returns a new panel that nothing keeps, unlike Revit, which adds the panel to its
        /// Add-Ins tab.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName) => new RibbonPanel(panelName);
        // Revit calls the provider's SetupDockablePane when the pane is registered.
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            // Whatever the provider fills in, including its FrameworkElement and initial state, is
            // dropped here. Revit shows that element in the registered pane.
            provider.SetupDockablePane(new DockablePaneProviderData());
            UIApplication.Application.panes[id] = new DockablePane();
        }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// This returns a plain RibbonItem that carries only the name. For PushButtonData, Revit
        /// returns a PushButton and shows it on the panel.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData) => new RibbonItem { Name = itemData.Name };
    }
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
    }
    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// assemblyName and className are discarded, so no button made here can run a command.
        /// Revit loads that class from that assembly when the button is pressed.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
    }
    public class RibbonItem
    {
        public string Name { get; internal set; }
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }
    public enum ExternalEventRequest { Accepted = 0, Denied = 2 }
    public class ExternalEvent
    {
        readonly IExternalEventHandler handler;
        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
        public ExternalEventRequest Raise()
        {
            if (UIApplication.current == null) return ExternalEventRequest.Denied;
            handler.Execute(UIApplication.current);
            return ExternalEventRequest.Accepted;
        }
    }

    // Dockable panes.
    public class DockablePaneId : IEquatable<DockablePaneId>
    {
        public DockablePaneId(Guid value) { Guid = value; }
        internal Guid Guid { get; }
        public bool Equals(DockablePaneId other) => other != null && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as DockablePaneId);
        public override int GetHashCode() => Guid.GetHashCode();
    }
    public class DockablePane
    {
        internal DockablePane() { }
        /// <summary>
        /// Show and Hide do nothing in this stub, whereas in Revit they show or hide the pane.
        /// </summary>
        public void Show() { }
        public void Hide() { }
    }
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }
    public class DockablePaneProviderData
    {
        object frameworkElement;
        public System.Windows.FrameworkElement FrameworkElement { get => (System.Windows.FrameworkElement)frameworkElement; set => frameworkElement = value; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
    }
    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
    }
    public enum DockPosition { Tabbed = 58, Right = 60, Floating = 61 }

    // Task dialogs: the text goes to the console and the default result comes back.
    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }
    public enum TaskDialogIcon { TaskDialogIconNone = 0, TaskDialogIconWarning = 1 }

    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + Title + ": " + string.Join(" | ", new[] { MainInstruction, MainContent }.Where(s => !string.IsNullOrEmpty(s))));
            if (DefaultButton != TaskDialogResult.None) return DefaultButton;
            return FirstButton(CommonButtons) ?? TaskDialogResult.Close;
        }
        static TaskDialogResult? FirstButton(TaskDialogCommonButtons b)
        {
            if (b.HasFlag(TaskDialogCommonButtons.Ok)) return TaskDialogResult.Ok;
            if (b.HasFlag(TaskDialogCommonButtons.Yes)) return TaskDialogResult.Yes;
            if (b.HasFlag(TaskDialogCommonButtons.No)) return TaskDialogResult.No;
            if (b.HasFlag(TaskDialogCommonButtons.Cancel)) return TaskDialogResult.Cancel;
            if (b.HasFlag(TaskDialogCommonButtons.Retry)) return TaskDialogResult.Retry;
            if (b.HasFlag(TaskDialogCommonButtons.Close)) return TaskDialogResult.Close;
            return null;
        }
        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = TaskDialogCommonButtons.Close }.Show();
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons, DefaultButton = defaultButton }.Show();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    // The selection belongs to the document, so every UIDocument made on it sees the same selection.
    public class Selection
    {
        readonly Document doc;
        internal Selection(Document doc) { this.doc = doc; }
        public ICollection<ElementId> GetElementIds() => doc.selection.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { doc.selection = elementIds.ToList(); }

        IEnumerable<Element> Picked(ISelectionFilter filter) =>
            doc.selection.Select(doc.GetElement).Where(e => e != null && (filter == null || filter.AllowElement(e)));
        // Stand-in for the user's pick: the first selected element (that the filter allows); none cancels the pick.
        public Reference PickObject(ObjectType objectType) => PickObject(objectType, (ISelectionFilter)null, null);
        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, (ISelectionFilter)null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var e = Picked(selectionFilter).FirstOrDefault();
            if (e == null) throw new Exceptions.OperationCanceledException();
            return new Reference(e);
        }
    }
}
