/*
 * Picks its texts from a resource set named after the current UI culture, then, when a button is
 * pressed, hands control back to Main: Yes either restarts the download or starts the update, and
 * No either deletes the download folder or awaits the owner's process_launch_pcportal before the
 * application exits.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Downloader
{
    /// <summary>
    /// The question Main asks after a download: with the installer's path, whether to update now
    /// or later; with "Try1" or "Try2", whether to try the download again; with "LastTry" or
    /// "NoResponse", that the download failed, before the program ends.
    /// </summary>
    public partial class Confirm : Form
    {
        private readonly Main owner;
        private readonly string mode;

        public Confirm(Main owner, string mode)
        {
            InitializeComponent();
            this.owner = owner;
            this.mode = mode;

            // The base name ends in the culture name, so "ja-JP" looks up Resource_ja-JP. If no
            // resource set can be found for that name, each GetString call below throws
            // MissingManifestResourceException.
            ResourceManager resourceManager = new ResourceManager("Downloader.Localization.Resource_" + CultureInfo.CurrentUICulture.Name, Assembly.GetExecutingAssembly());
            switch (mode)
            {
                case "Try1":
                case "Try2":
                    labelMessage.Text = resourceManager.GetString("retryQuestionText");
                    buttonYes.Text = resourceManager.GetString("retryText");
                    buttonNo.Text = resourceManager.GetString("cancelText");
                    break;
                case "LastTry":
                case "NoResponse":
                    // These two modes only report a failure, so Yes is hidden and No serves as the
                    // single acknowledging button.
                    labelMessage.Text = resourceManager.GetString(mode == "LastTry" ? "downloadFailedText" : "noResponseText");
                    buttonYes.Visible = false;
                    buttonNo.Text = resourceManager.GetString("okText");
                    break;
                // Any other mode, which includes the installer's path, is taken as the install
                // question.
                default:
                    labelMessage.Text = resourceManager.GetString("confirmInstallText");
                    buttonYes.Text = resourceManager.GetString("installNowText");
                    buttonNo.Text = resourceManager.GetString("installLaterText");
                    break;
            }
        }

        private void Confirm_Load(object sender, EventArgs e)
        {
            Screen screen = Screen.PrimaryScreen;
            // Centres the form horizontally and puts it 20 px above the bottom of the working
            // area. For example, a 1920×1040 working area and a 400×200 form give x = 760 and y =
            // 820.
            Location = new System.Drawing.Point((screen.WorkingArea.Width - Width) / 2, screen.WorkingArea.Height - Height - 20);
        }

        private void buttonYes_Click(object sender, EventArgs e)
        {
            // The handler keeps running after Close, so the owner's method runs once the dialog is
            // already closed.
            Close();
            if (mode == "Try1" || mode == "Try2")
            {
                owner.Download_Load();
            }
            else
            {
                owner.UpdateInstall();
            }
        }

        /// <summary>
        /// Hide rather than Close keeps the form alive through the await. Because of the await,
        /// Application.Exit runs only after the launch task completes.
        /// </summary>
        private async void buttonNo_Click(object sender, EventArgs e)
        {
            Hide();
            if (mode == "Try1" || mode == "Try2" || mode == "LastTry" || mode == "NoResponse")
            {
                // Declining a retry and acknowledging a failure both end the same way: the
                // downloaded files are removed.
                owner.DeleteDirectory(owner.GetDownloadPath());
            }
            else
            {
                await owner.process_launch_pcportal();
            }
            Application.Exit();
        }
    }
}
