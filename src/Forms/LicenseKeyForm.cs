/*
 * Lets the user view, request and confirm a license key. Whenever the key text changes,
 * `UpdateStatusLabelAndButtons` decrypts it and sets the status label and buttons. The Request
 * button gets a key from `AzureFunctionWebRequest`: a renewal when a key was passed in, otherwise
 * an initial key built from machine, account and email details. Confirm copies the text into
 * `LicenseKey` and closes with OK, so callers read `LicenseKey` (and `UserLicense` after an
 * initial request) once `ShowDialog` returns.
 */
using SyreRo.Model;
using System;
using System.Windows.Forms;

namespace SyreRo.Forms
{
    /// <summary>
    /// This class is the LicenseKeyForm class.
    /// </summary>
    public partial class LicenseKeyForm : Form
    {
        /// <summary>
        /// This constructor calls the InitializeComponent method.
        /// </summary>
        public LicenseKeyForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor sets the LicenseKey property based on the licenseKey parameter and calls the InitializeComponent method.
        /// </summary>
        /// <param name="licenseKey">The specified licenseKey.</param>
        public LicenseKeyForm(string licenseKey)
            : this()
        {
            // Runs after `this()` has built the controls, but it has no effect on them until the
            // Load handler copies it into the text box.
            LicenseKey = licenseKey;
        }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the user license.
        /// </summary>
        public UserLicense UserLicense { get; set; }

        #region Load, Request and Confirm License Key
        /// <summary>
        /// The Load event handler for the LicenseKeyForm. It updates the status label and buttons if the license key is not present.
        /// </summary>
        private void LicenseKeyForm_Load(object sender, EventArgs e)
        {
            // Assigning a non-empty key raises TextChanged, which refreshes the status. An empty
            // key would not change the empty text box and raise no event, so the else branch
            // refreshes it directly.
            if (!string.IsNullOrEmpty(LicenseKey))
            {
                tbLicenseKey.Text = LicenseKey;
            }
            else
            {
                // If the LicenseKey is null or empty, then update the Status label.
                UpdateStatusLabelAndButtons(LicenseKey);
            }
        }

        /// <summary>
        /// This is the Click event handler for the RequestLicenseKey button.
        /// </summary>
        private void btnRequestKey_Click(object sender, EventArgs e)
        {
            try
            {
                // This handler never re-enables the button itself. Only the refresh triggered by a
                // change to the text box turns it back on, and only for an invalid or nearly
                // expired key.
                this.btnRequestKey.Enabled = false;

                string newLicenseKey = string.Empty;
                if (!string.IsNullOrEmpty(LicenseKey))
                {
                    // With an existing key, the request is a renewal of that key, not a new
                    // registration.
                    newLicenseKey = AzureFunctionWebRequest.RequestNewLicenseKey(LicenseKey, true);
                }
                else
                {
                    string machineName = Environment.MachineName;
                    string userDomainName = Environment.UserDomainName;
                    string userName = Environment.UserName;
                    
                    string ADUserEmail = AccountInfo.GetUserEmailFromAD();
                    // Besides returning an email, this call fills `customProperties`, which is
                    // sent along with the initial request below.
                    string Office365Email = AccountInfo.GetUserEmailFromOffice365(Globals.ThisAddIn.Application, out System.Collections.Generic.List<string> customProperties);
                    var userEimal = !string.IsNullOrEmpty(ADUserEmail) ? ADUserEmail : Office365Email;
                    if (string.IsNullOrEmpty(userEimal))
                    {
                        // Used only when neither the directory nor Office yields an email.
                        // Whatever `EmailAddress` holds afterwards is sent, however the dialog was
                        // closed.
                        EmailAddressForm dialog = new EmailAddressForm();
                        dialog.ShowDialog();
                        userEimal = dialog.EmailAddress;
                    }
                    string currentVersion = ApplicationState.GetPublishVersion();
                    UserLicense = AzureFunctionWebRequest.RequestInitialLicenseKey(machineName, userDomainName, userName, userEimal, currentVersion, customProperties, true);
                    // A null `UserLicense` is treated as an empty key, so it leads to the
                    // information message below rather than an exception.
                    newLicenseKey = UserLicense == null? string.Empty : UserLicense.LicenseKey;
                }

                // This assignment raises TextChanged when the text actually changes, so the new
                // key is decrypted and the buttons are re-evaluated at once.
                this.tbLicenseKey.Text = newLicenseKey;
                if (string.IsNullOrEmpty(newLicenseKey))
                {
                    // 顯示請求許可證失敗的對話框
                    MessageBox.Show(DialogMessages.NewLicenseKeyRequestProcessing, "Request LicenseKey", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // Once a key has been obtained, Cancel is disabled, leaving Confirm as the
                    // button for finishing the dialog.
                    this.btnCancel.Enabled = false;
                }               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Request LicenseKey Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a request email containing the current key and machine details. It opens an
        /// Outlook mail item through COM when Outlook is registered and has a profile, and
        /// otherwise shows `RequestLicenseKeyForm` with the same text. Any failure while using
        /// Outlook also falls back to that form.
        /// </summary>
        private void OldLogicRequestLicenseKey()
        {
            try
            {
                string toEmail = "licensedesk@vendor.example";
                string subject = "New License Key - Vendor MDM Add-In for Excel - Version: " + ApplicationState.GetPublishVersion();
                string machineName = Environment.MachineName;
                string userDomainName = Environment.UserDomainName;
                string userName = Environment.UserName;
                string body = string.Format("Current LicenseKey: {0}\r\nMachineName: {1}\r\nDomainName: {2}\r\nUserName: {3}", LicenseKey, machineName, userDomainName, userName);
                try
                {
                    Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                    if (outlookType == null)
                    {
                        RequestLicenseKeyForm dialog = new RequestLicenseKeyForm(toEmail, subject, body);
                        dialog.ShowDialog();
                    }
                    else
                    {
                        Microsoft.Office.Interop.Outlook.Application outlookObj = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                        // An empty profile name is treated as Outlook having no usable account, so
                        // the in-app form is shown instead of a mail item.
                        if (string.IsNullOrEmpty(outlookObj.Session.CurrentProfileName))
                        {
                            RequestLicenseKeyForm dialog = new RequestLicenseKeyForm(toEmail, subject, body);
                            dialog.ShowDialog();
                        }
                        else
                        {
                            Microsoft.Office.Interop.Outlook.MailItem mailItem = outlookObj.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                            mailItem.To = toEmail;
                            mailItem.Subject = subject;
                            mailItem.Body = body;
                            mailItem.Display(true);
                        }
                    }
                }
                catch (Exception)
                {
                    RequestLicenseKeyForm dialog = new RequestLicenseKeyForm(toEmail, subject, body);
                    dialog.ShowDialog();
                }
            }
            catch
            { MessageBox.Show(DialogMessages.ContactLicenseKeyError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { this.DialogResult = DialogResult.Cancel; }
        }

        /// <summary>
        /// This is the Click event handler for the ConfirmLicenseKey button.
        /// </summary>
        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // Setting `DialogResult` on a modally shown form closes it, so `LicenseKey` must be
            // stored before that happens.
            LicenseKey = tbLicenseKey.Text;
            DialogResult = DialogResult.OK;
        }
        #endregion

        #region UpdateStatus Label and Buttons
        /// <summary>
        /// This is the TextChanged event handler for the LicenseKey textbox.
        /// </summary>
        private void tbLicenseKey_TextChanged(object sender, EventArgs e)
        {
            UpdateStatusLabelAndButtons(tbLicenseKey.Text);
        }

        /// <summary>
        /// This private method updates the Status label and buttons based on the LicenseKey.
        /// </summary>
        /// <param name="licenseKey">The specified licenseKey.</param>
        private void UpdateStatusLabelAndButtons(string licenseKey)
        {
            // With no key, Confirm is disabled but the Request button keeps its current state.
            if (string.IsNullOrEmpty(licenseKey))
            {
                lblStatus.Text = PleaseEnterLicenseKeyMessage;
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblRequestKey.Visible = true;
                btnConfirm.Enabled = false;
            }
            else
            {
                // Returns whether the key decrypts. On success it outputs the email and expiry; on
                // failure it outputs a message shown as the status.
                bool valid = InternalLicenseKey.DecryptLicenseKey(licenseKey, out string userEmail, out DateTime expirationDateTime, out string exceptionMessage);
                lblStatus.Text = valid ? GetLicenseKeyMessage(userEmail, expirationDateTime) : exceptionMessage;
                lblStatus.ForeColor = valid ? System.Drawing.SystemColors.ControlText : System.Drawing.Color.Red;
                // Seven days is the renewal window. For example, with expiry five days away,
                // Today+7 lies past the expiry, so the request label appears while Confirm stays
                // enabled.
                lblRequestKey.Visible = !valid || DateTime.Today.AddDays(7) > expirationDateTime;
                // Confirm also requires the text to differ from `LicenseKey`. Reopening the form
                // with its current key therefore leaves Confirm disabled until the key is edited.
                btnConfirm.Enabled = valid && !(System.DateTime.Today > expirationDateTime) && LicenseKey != tbLicenseKey.Text;
                btnRequestKey.Enabled = !valid || DateTime.Today.AddDays(7) > expirationDateTime;
            }
        }
        #endregion

        private static string PleaseEnterLicenseKeyMessage => "Please enter your BRALERIX MDM Add-in license key.";

        private static string ValidLicenseKeyMessage => "License key for {0} {1} on {2}.";

        /// <summary>
        /// Produces, for example, "License key for {email} has expired on yyyy/MM/dd" once today is
        /// past the expiry, and "will expire" otherwise, including on the expiry day itself.
        /// </summary>
        private string GetLicenseKeyMessage(string email, DateTime expirationDate) => string.Format
        (
            ValidLicenseKeyMessage,
            email,
            DateTime.Today > expirationDate ? "has expired" : "will expire",
            expirationDate.ToString("yyyy/MM/dd")
        );       
    }
}
