// The host's part on a machine without Excel: creates the Excel stand-in with one workbook, loads the
// add-in through the VSTO stand-in's factory in Office's order (Initialize, ribbon, data bindings,
// FinishInitialization -> ThisAddIn_Startup), shows the Excel window and, once it is closed, runs the
// add-in's shutdown. No logic of the add-in lives here.
using System;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // as .NET Framework does, a refreshed section of the add-in's .config is read anew (Mono keeps the first read)
            System.Configuration.RefreshingConfigSystem.Install();

            var application = new Excel.Application();
            application.Workbooks.Add();

            var factory = new ApplicationFactory(application);
            IAddInExtension addIn = new SyreRo.ThisAddIn(factory, null);
            addIn.Initialize();
            addIn.CreateRibbonExtensibilityObject().GetCustomUI("Microsoft.Excel.Workbook");
            addIn.InitializeDataBindings();
            addIn.FinishInitialization();

            System.Windows.Forms.Application.Run(new Excel.ExcelWindow(application, factory));

            addIn.OnShutdown();
        }
    }
}
