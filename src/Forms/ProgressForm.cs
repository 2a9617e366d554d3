using SyreRo.Model;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Runs one piece of work off the UI thread while it shows the pre caption and a running bar.
    /// When the work is done it shows the post caption for a moment and closes itself, so
    /// ShowDialog returns only after the work has finished. The work's return value is kept in
    /// SaveSuccess, NrOfAffectedRows or DataLoadResultType, depending on the constructor used.
    /// </summary>
    public partial class ProgressForm : Form
    {
        private const string DefaultPreCaption = "Loading...";
        private const string DefaultPostCaption = "Done.";
        private const int PostCaptionDisplayMilliseconds = 800;

        private readonly Action _work;
        private readonly string _preCaption;
        private readonly string _postCaption;
        private bool _workDone;

        private ProgressForm(string preCaption, string postCaption)
        {
            InitializeComponent();
            _preCaption = preCaption ?? DefaultPreCaption;
            _postCaption = postCaption ?? DefaultPostCaption;
        }

        public ProgressForm(Action work, string preCaption = null, string postCaption = null)
            : this(preCaption, postCaption)
        {
            _work = work;
        }

        public ProgressForm(Func<bool> work, string preCaption = null, string postCaption = null)
            : this(preCaption, postCaption)
        {
            _work = () => SaveSuccess = work();
        }

        public ProgressForm(Func<int> work, string preCaption = null, string postCaption = null)
            : this(preCaption, postCaption)
        {
            _work = () => NrOfAffectedRows = work();
        }

        public ProgressForm(Func<DataLoadResultType> work, string preCaption = null, string postCaption = null)
            : this(preCaption, postCaption)
        {
            // Until the work returns a result, the load counts as failed. An exception in the work
            // therefore leaves UnhandledError, never the DataTableResult of a normal load.
            DataLoadResultType = DataLoadResultType.UnhandledError;
            _work = () => DataLoadResultType = work();
        }

        /// <summary>
        /// The result of a Func&lt;bool&gt; work; false when the work threw.
        /// </summary>
        public bool SaveSuccess { get; private set; }

        /// <summary>
        /// The result of a Func&lt;int&gt; work; 0 when the work threw.
        /// </summary>
        public int NrOfAffectedRows { get; private set; }

        /// <summary>
        /// The result of a Func&lt;DataLoadResultType&gt; work; UnhandledError when the work threw.
        /// </summary>
        public DataLoadResultType DataLoadResultType { get; private set; }

        private async void ProgressForm_Shown(object sender, EventArgs e)
        {
            lblCaption.Text = _preCaption;

            Exception workException = null;
            try
            {
                await Task.Run(_work);
            }
            catch (Exception ex)
            {
                workException = ex;
            }

            _workDone = true;

            if (workException != null)
            {
                // The exception is shown here and not passed on, so the caller reads the default
                // result and continues.
                MessageBox.Show("An error occurred:" + Environment.NewLine + workException.Message + Environment.NewLine + Environment.NewLine + workException.StackTrace, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = progressBar.Maximum;
                lblCaption.Text = _postCaption;

                await Task.Delay(PostCaptionDisplayMilliseconds);
            }

            // The form may already have been closed meanwhile.
            if (Visible)
                Close();
        }

        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ShowDialog must not return before the work has finished, because the caller reads
            // the result right after it.
            if (!_workDone)
                e.Cancel = true;
        }
    }
}
