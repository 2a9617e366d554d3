using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// Shows the license key request mail (recipient, subject and body) for sending by hand, when
    /// no Outlook mail can be opened.
    /// </summary>
    public partial class RequestLicenseKeyForm : Form
    {
        public RequestLicenseKeyForm(string toEmail, string subject, string body)
        {
            InitializeComponent();
            tbTo.Text = toEmail;
            tbSubject.Text = subject;
            tbBody.Text = body;
        }
    }
}
