// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which comes only with Outlook
// on Windows and is served by no package registry, so it is not on this machine. Written from the
// add-in's calls; only the members it uses. The add-in reaches Outlook through COM activation
// (Type.GetTypeFromProgID / Activator.CreateInstance), which Mono does not have; there the add-in takes
// its own fallback path and these classes are not reached.

using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A mail message being written. <see cref="Display"/> shows it in a plain message window whose edits
    /// are kept in the item.
    /// </summary>
    public class MailItem
    {
        internal MailItem()
        {
        }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>Shows the message window; modal when <paramref name="Modal"/> is true.</summary>
        public void Display(object Modal = null)
        {
            var form = new Form { Text = (string.IsNullOrEmpty(this.Subject) ? "Untitled" : this.Subject) + " - Message", Size = new Size(640, 480), StartPosition = FormStartPosition.CenterScreen };
            var body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = this.Body };
            var header = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, RowCount = 2, AutoSize = true };
            header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            var to = new TextBox { Dock = DockStyle.Fill, Text = this.To };
            var subject = new TextBox { Dock = DockStyle.Fill, Text = this.Subject };
            header.Controls.Add(new Label { Text = "To...", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            header.Controls.Add(to, 1, 0);
            header.Controls.Add(new Label { Text = "Subject", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            header.Controls.Add(subject, 1, 1);
            to.TextChanged += (s, e) => this.To = to.Text;
            subject.TextChanged += (s, e) => this.Subject = subject.Text;
            body.TextChanged += (s, e) => this.Body = body.Text;
            form.Controls.Add(body);
            form.Controls.Add(header);

            if (Modal is bool modal && modal)
            {
                using (form)
                    form.ShowDialog();
            }
            else
            {
                form.Show();
            }
        }
    }
}
