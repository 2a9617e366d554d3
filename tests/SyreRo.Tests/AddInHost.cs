using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    /// <summary>
    /// Starts the add-in as examples/ExcelHost does (Excel stand-in, VSTO factory, Office's lifecycle order)
    /// and answers the licence dialogs of the start; then does what a confirmed key does.
    /// </summary>
    internal sealed class AddInHost : IDisposable
    {
        public Excel.Application Application { get; }
        public ThisAddIn AddIn { get; }
        public ApplicationFactory Factory { get; }
        public CustomRibbon Ribbon => Globals.Ribbons.CustomRibbon;

        /// <summary>Texts ("caption: message") of the message boxes and captions of the dialogs met at start.</summary>
        public List<string> StartDialogs { get; }

        static AddInHost()
        {
            System.Configuration.RefreshingConfigSystem.Install();
        }

        public AddInHost(bool confirmLicense = true)
        {
            Application = new Excel.Application();
            Application.Workbooks.Add();
            Factory = new ApplicationFactory(Application);
            AddIn = new ThisAddIn(Factory, null);
            IAddInExtension lifecycle = AddIn;
            lifecycle.Initialize();
            lifecycle.CreateRibbonExtensibilityObject().GetCustomUI("Microsoft.Excel.Workbook");
            lifecycle.InitializeDataBindings();
            using (var dialogs = new Dialogs(form => DialogResult.Cancel))
            {
                lifecycle.FinishInitialization();
                StartDialogs = dialogs.Seen;
            }

            if (confirmLicense)
                Ribbon.InitializeRibbon(true);
        }

        public void Dispose()
        {
            // changed user settings are sent at shutdown behind a licence check, whose dialogs are cancelled here
            using (new Dialogs(form => DialogResult.Cancel))
                ((IAddInExtension)AddIn).OnShutdown();
            // Excel's process ends here and takes the static sheet entries with it; the test process lives on.
            SyreRo.Model.SheetSettings.ManagedSheetManager.Reset();
        }
    }

    /// <summary>
    /// Answers each modal dialog shown on this thread while it is alive, once: message boxes get the button
    /// the answer names (the first one when none fits), other dialogs get the answer as their DialogResult.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        private readonly Func<Form, DialogResult> _answer;
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public List<string> Seen { get; } = new List<string>();

        public Dialogs(Func<Form, DialogResult> answer)
        {
            _answer = answer;
            _timer.Tick += (s, e) => AnswerOpenDialogs();
            _timer.Start();
        }

        /// <summary>The message of a message box form, or null for another form.</summary>
        public static string MessageOf(Form form)
        {
            return form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
        }

        private void AnswerOpenDialogs()
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !(f is SyreRo.Forms.ProgressForm)).ToList())
            {
                if (!_answered.Add(form)) continue;
                var message = MessageOf(form);
                Seen.Add(message == null ? form.Text : form.Text + ": " + message);
                var answer = _answer(form);
                if (message == null)
                {
                    // None: the answer has filled in and pressed the dialog's own buttons itself
                    if (answer != DialogResult.None)
                        form.DialogResult = answer;
                    continue;
                }

                var buttons = form.Controls.OfType<Button>().ToList();
                var button = buttons.FirstOrDefault(b => b.DialogResult == answer || b.Text == answer.ToString()) ?? buttons.First();
                button.PerformClick();
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
