// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.
//
// IAddInExtension is this stand-in's own entry point for the host (in Office the VSTO loader calls the
// add-in's protected lifecycle members). AddInBase implements it explicitly, so a host or a test drives
// an add-in from outside like this:
//
//     var factory = new Microsoft.Office.Tools.Excel.ApplicationFactory(excelApplication);
//     var addIn = new ThisAddIn(factory, null);
//     var lifecycle = (Microsoft.Office.Tools.IAddInExtension)addIn;
//     lifecycle.Initialize();                                   // host item, task pane collections
//     var ribbons = lifecycle.CreateRibbonExtensibilityObject(); // the ribbon manager (ribbons created)
//     ribbons.GetCustomUI("Microsoft.Excel.Workbook");          // loads the ribbons (Load), before Startup as in Office
//     lifecycle.FinishInitialization();                         // raises Startup
//     lifecycle.InitializeDataBindings();
//     new Microsoft.Office.Interop.Excel.ExcelWindow(excelApplication, factory).ShowDialog(); // loads any ribbon not loaded yet
//     lifecycle.OnShutdown();                                   // raises Shutdown

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Lets the host run the add-in's lifecycle, in the order Office does.
    /// </summary>
    public interface IAddInExtension
    {
        /// <summary>Calls the add-in's protected <c>Initialize</c>.</summary>
        void Initialize();

        /// <summary>Calls the add-in's protected <c>FinishInitialization</c> (raises <c>Startup</c>).</summary>
        void FinishInitialization();

        /// <summary>Calls the add-in's protected <c>InitializeDataBindings</c>.</summary>
        void InitializeDataBindings();

        /// <summary>Calls the add-in's protected <c>OnShutdown</c> (raises <c>Shutdown</c>).</summary>
        void OnShutdown();

        /// <summary>Calls the add-in's protected <c>CreateRibbonExtensibilityObject</c>.</summary>
        Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject();
    }
}
