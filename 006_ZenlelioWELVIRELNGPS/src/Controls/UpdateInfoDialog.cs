/*
 * A Windows Forms dialog that asks the user to allow update checks, checks for a new version, and
 * downloads or installs it. The constructor opens it in one of two modes: an admission mode with a
 * check button, or a download mode with release notes. Checking runs as an awaited async call, and
 * downloading runs on a BackgroundWorker whose progress and completion events update the labels.
 * Closing cancels both kinds of work and writes the two consent checkboxes back to the global
 * settings.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Threading;
  using System.Windows.Forms;

  using Globals;
  using log4net;

  using PiWeb.Common.Localization;

  using Zenlelio.WELVIREL.Globals;

  /// <summary>
  /// Dialog to update NGPS.
  /// </summary>
  public class UpdateInfoDialog : Form
  {
    private static readonly ILog Log = LogManager.GetLogger("UpdateHandler");
    private Button _UpdateButton;
    private Label _ReleaseNotesLabel;
    private ProgressBar _DownloadProgressBar;
    private Label _DownloadInfoLabel;
    private BackgroundWorker _BckgrdWorker;
    private Button _CancelButton;
    private System.ComponentModel.Container components;
    private Button _CloseButton;
    private Button _DownloadButton;
    private Panel _UpdateAvailablePanel;
    private TextBox _ReleaseNotesTextBox;
    private bool _DownloadOnly;
    private CheckBox _AgreeOsCheckBox;
    private CheckBox _AgreeAutoCheckBox;
    private Label _AutomaticUpdatesAdviceLabel;
    private Button _CheckForUpdatesButton;
    private CancellationTokenSource _CancellationTokenSource;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateInfoDialog"/> class.
    /// </summary>
    public UpdateInfoDialog()
    {
      this.InitializeComponent();

      this.ApplyDefaultControlFont();

      // The nullable setting counts as consent only when it holds true; null leaves the box
      // unchecked.
      this._AgreeOsCheckBox.Checked = GlobalSettings.Settings.AllowTransferOfOSForUpdates.HasValue && GlobalSettings.Settings.AllowTransferOfOSForUpdates.Value;
      this._AgreeOsCheckBox.Text = this._AgreeOsCheckBox.Text + " (" + UpdateHandler.UserEnvironment + ")";

      this._AgreeAutoCheckBox.Checked = GlobalSettings.Settings.AllowAutomaticCheckForUpdates.HasValue && GlobalSettings.Settings.AllowAutomaticCheckForUpdates.Value;

      // Download mode is chosen only when automatic checks are allowed and a check has already
      // found an update; otherwise the dialog asks for consent first.
      if (UpdateHandler.CanCheckAutomaticallyForUpdates && UpdateHandler.IsUpdateAvailable)
        this.InitializeDialogForDownload();
      else
        this.InitializeDialogForAdmission();
    }

    private void InitializeDialogForAdmission()
    {
      this.Text = ResourceHelper.Get(typeof(UpdateHandler), "AutoUpdateCheck");

      this._DownloadButton.Visible = this._UpdateButton.Visible = this._ReleaseNotesTextBox.Visible = this._ReleaseNotesLabel.Visible = false;
      this._AutomaticUpdatesAdviceLabel.Visible = true;

      // If automatic checks are allowed but found nothing, the advice label says so instead of
      // showing its default text.
      if (UpdateHandler.CanCheckAutomaticallyForUpdates && !UpdateHandler.IsUpdateAvailable)
        this._AutomaticUpdatesAdviceLabel.Text = ResourceHelper.Get(typeof(UpdateHandler), "NoUpdateAvailable");

      this._CheckForUpdatesButton.Visible = true;
    }

    private void InitializeDialogForDownload()
    {
      if (UpdateHandler.IsUpdateAvailable)
      {
        // The title is a format string filled with the new version number.
        this.Text = ResourceHelper.Format<UpdateInfoDialog>("$this.Text", UpdateHandler.UpdateVersion);

        if (UpdateHandler.ReleaseNotesAvailable)
          this._ReleaseNotesTextBox.Text = UpdateHandler.ReleaseNotesText;

        // The download button is hidden once this version is already on disk, but the update
        // button stays so the user can still install it.
        this._DownloadButton.Visible = !UpdateHandler.CurrentVersionAlreadyDownloaded;

        // The worker is created only in download mode, so it stays null in admission mode; that is
        // why OnClosing uses null-conditional calls.
        this._BckgrdWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        this._BckgrdWorker.DoWork += this.BckgrWorker_DoWork;
        this._BckgrdWorker.RunWorkerCompleted += this.BckgrWorker_RunWorkerCompleted;
        this._BckgrdWorker.ProgressChanged += this.BckgrWorker_ProgressChanged;

        this._CheckForUpdatesButton.Visible = false;
        this._AutomaticUpdatesAdviceLabel.Visible = false;
        this._ReleaseNotesTextBox.Visible = this._ReleaseNotesLabel.Visible = this._UpdateButton.Visible = true;
      }
    }

    private void AdmissionCheckboxes_CheckedChanged(object sender, EventArgs e)
    {
      // Every action button and the auto-check box follow the OS-transfer consent, so no update
      // work can start without it.
      this._CheckForUpdatesButton.Enabled = this._UpdateButton.Enabled = this._DownloadButton.Enabled = this._AgreeAutoCheckBox.Enabled = this._AgreeOsCheckBox.Checked;

      // Withdrawing OS consent also clears automatic checking, which depends on it.
      if (!this._AgreeOsCheckBox.Checked)
        this._AgreeAutoCheckBox.Checked = false;
    }

    /// <summary>
    /// The method is async void so a click can await the check; after the await, the UI code
    /// resumes on the UI thread.
    /// </summary>
    private async void CheckForUpdatesButton_Click(object sender, EventArgs e)
    {
      this._AgreeOsCheckBox.Enabled = this._AgreeAutoCheckBox.Enabled = this._CheckForUpdatesButton.Enabled = false;
      this._DownloadProgressBar.Visible = this._DownloadInfoLabel.Visible = true;
      this._DownloadInfoLabel.Text = ResourceHelper.Get(typeof(UpdateHandler), "CheckingForUpdate");
      this._DownloadProgressBar.Style = ProgressBarStyle.Marquee;
      // The advice label shrinks by 50 pixels to make room for the progress bar and grows back by
      // the same amount after the check, so these two steps must stay paired.
      this._AutomaticUpdatesAdviceLabel.Size = new Size(this._AutomaticUpdatesAdviceLabel.Width, this._AutomaticUpdatesAdviceLabel.Height - 50);

      // This source is kept in a field so OnClosing can cancel a check that is still running.
      this._CancellationTokenSource = new CancellationTokenSource();
      await UpdateHandler.CheckForUpdates(this._CancellationTokenSource.Token);

      this._AutomaticUpdatesAdviceLabel.Size = new Size(this._AutomaticUpdatesAdviceLabel.Width, this._AutomaticUpdatesAdviceLabel.Height + 50);
      this._DownloadProgressBar.Style = ProgressBarStyle.Blocks;
      this._AgreeOsCheckBox.Enabled = this._AgreeAutoCheckBox.Enabled = this._CheckForUpdatesButton.Enabled = true;
      this._DownloadProgressBar.Visible = this._DownloadInfoLabel.Visible = false;

      // A successful check switches the open dialog into download mode, which also creates the
      // worker.
      if (UpdateHandler.IsUpdateAvailable)
        this.InitializeDialogForDownload();
      else
        this._AutomaticUpdatesAdviceLabel.Text = ResourceHelper.Get(typeof(UpdateHandler), "NoUpdateAvailable");
    }

    private void UpdateOrDownloadButton_Click(object sender, EventArgs e)
    {
      this._AgreeAutoCheckBox.Enabled = this._AgreeOsCheckBox.Enabled = false;
      // Both buttons share this handler, and the sender decides whether to stop after the download
      // or go on to install.
      this._DownloadOnly = sender == this._DownloadButton;

      this._DownloadInfoLabel.Visible = this._DownloadProgressBar.Visible = this._CancelButton.Visible = true;
      this._UpdateButton.Visible = this._DownloadButton.Visible = this._CloseButton.Visible = false;

      // The release notes shrink by 50 pixels to make room for the progress bar and the info
      // label.
      this._ReleaseNotesTextBox.Size = new Size(this._ReleaseNotesTextBox.Width, this._ReleaseNotesTextBox.Height - 50);
      // The label starts as 0 of the total MB at 0 percent, using the same format string as the
      // progress handler.
      this._DownloadInfoLabel.Text = ResourceHelper.Format<UpdateInfoDialog>("_DownloadInfoLabel.Text", 0, UpdateHandler.UpdateVersionInformation.SizeInMB, 0);

      // The worker must not be busy here, because RunWorkerAsync throws if it is; hiding both
      // buttons above prevents a second start.
      this._BckgrdWorker.RunWorkerAsync();
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      this._DownloadInfoLabel.Text = ResourceHelper.Get(typeof(UpdateHandler), "Canceling");
      this._CancelButton.Enabled = false;
      // CancelAsync only sets CancellationPending; the download must notice it, and the result
      // then arrives in RunWorkerCompleted with Cancelled set.
      this._BckgrdWorker.CancelAsync();
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void BckgrWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      // This runs on the worker thread and passes the worker and its event args so the download
      // can report progress and mark cancellation.
      UpdateHandler.DownloadCurrentVersion(sender as BackgroundWorker, e);
    }

    private void BckgrWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // The reported value is treated as megabytes already downloaded. For example, 25 of 50 MB
      // gives 100 * 25 / 50 = 50 percent.
      var percentage = (int)(100 * e.ProgressPercentage / UpdateHandler.UpdateVersionInformation.SizeInMB);

      this._DownloadProgressBar.Value = percentage;
      this._DownloadInfoLabel.Text = ResourceHelper.Format<UpdateInfoDialog>("_DownloadInfoLabel.Text", e.ProgressPercentage, UpdateHandler.UpdateVersionInformation.SizeInMB, percentage);
    }

    private void BckgrWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      this._DownloadProgressBar.Visible = false;
      this._AgreeAutoCheckBox.Enabled = this._AgreeOsCheckBox.Enabled = true;

      if (!e.Cancelled && e.Error == null)
      {
        // In update mode, a confirmation box warns that the program will close, and installation
        // starts only if the user clicks OK.
        if (!this._DownloadOnly)
        {
          this._CancelButton.Enabled = false;
          this._DownloadInfoLabel.Text = ResourceHelper.Format(typeof(UpdateHandler), "InstallationInProgress", UpdateHandler.UpdateVersion);

          if (MessageBox.Show(this, ResourceHelper.Get(typeof(UpdateHandler), "CloseAdvice"), string.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            UpdateHandler.InstallCurrentVersion();
        }
        else
        {
          // After a download-only run, the update button comes back so the user can install the
          // file just saved.
          this._CancelButton.Visible = false;
          this._UpdateButton.Visible = this._CloseButton.Visible = true;
          this._DownloadInfoLabel.Text = ResourceHelper.Format(typeof(UpdateHandler), "DownloadFinished", UpdateHandler.UpdateVersion);
        }
      }
      else
      {
        // A cancelled or failed download removes the partial file. A failed delete is logged and
        // does not stop the error or cancel handling below.
        try
        {
          if (UpdateHandler.SavedFilePath != null)
            System.IO.File.Delete(UpdateHandler.SavedFilePath);
        }
        catch (Exception ex)
        {
          Log.ErrorFormat("Error on removing incomplete downloaded PiWeb file: {0}", ex);
        }

        if (e.Error != null)
        {
          this._DownloadProgressBar.Value = 0;
          // The inner exception's message is shown when there is one, because it is usually more
          // specific than the wrapper's.
          this._DownloadInfoLabel.Text = ResourceHelper.Format(typeof(UpdateHandler), "ErrorDownload", e.Error.InnerException != null ? e.Error.InnerException.Message : e.Error.Message);
          this._CancelButton.Visible = false;
          this._UpdateButton.Visible = this._CloseButton.Visible = true;
        }

        // A user cancel closes the whole dialog rather than returning to the buttons.
        if (e.Cancelled)
          this.Close();
      }
    }

    /// <summary>
    /// See <see href="https://docs.microsoft.com/de-de/dotnet/api/system.windows.forms.form.onclosing"/> for details.
    /// </summary>
    /// <param name="e"><see cref="CancelEventArgs"/> instance containing the event data.</param>
    protected override void OnClosing(CancelEventArgs e)
    {
      // A pending check and a running download are both told to stop before the form closes.
      this._CancellationTokenSource?.Cancel();
      this._BckgrdWorker?.CancelAsync();

      base.OnClosing(e);

      // The consent choices are saved after the base closing logic runs, whether or not the close
      // is cancelled.
      GlobalSettings.Settings.AllowAutomaticCheckForUpdates = this._AgreeAutoCheckBox.Checked;
      GlobalSettings.Settings.AllowTransferOfOSForUpdates = this._AgreeOsCheckBox.Checked;
      GlobalSettings.Settings.Save();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateInfoDialog));
      this._DownloadProgressBar = new ProgressBar();
      this._DownloadInfoLabel = new Label();
      this._ReleaseNotesLabel = new Label();
      this._CloseButton = new Button();
      this._CancelButton = new Button();
      this._DownloadButton = new Button();
      this._UpdateButton = new Button();
      this._UpdateAvailablePanel = new Panel();
      this._CheckForUpdatesButton = new Button();
      this._AutomaticUpdatesAdviceLabel = new Label();
      this._AgreeAutoCheckBox = new CheckBox();
      this._AgreeOsCheckBox = new CheckBox();
      this._ReleaseNotesTextBox = new TextBox();
      this._UpdateAvailablePanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // _DownloadProgressBar
      // 
      resources.ApplyResources(this._DownloadProgressBar, "_DownloadProgressBar");
      this._DownloadProgressBar.Name = "_DownloadProgressBar";
      // 
      // _DownloadInfoLabel
      // 
      resources.ApplyResources(this._DownloadInfoLabel, "_DownloadInfoLabel");
      this._DownloadInfoLabel.Name = "_DownloadInfoLabel";
      // 
      // _ReleaseNotesLabel
      // 
      resources.ApplyResources(this._ReleaseNotesLabel, "_ReleaseNotesLabel");
      this._ReleaseNotesLabel.Name = "_ReleaseNotesLabel";
      // 
      // _CloseButton
      // 
      resources.ApplyResources(this._CloseButton, "_CloseButton");
      this._CloseButton.DialogResult = DialogResult.Cancel;
      this._CloseButton.Image = global::Icons16.application_delete;
      this._CloseButton.Name = "_CloseButton";
      this._CloseButton.UseVisualStyleBackColor = true;
      this._CloseButton.Click += this.CloseButton_Click;
      // 
      // _CancelButton
      // 
      resources.ApplyResources(this._CancelButton, "_CancelButton");
      this._CancelButton.Image = global::Icons16.cancel;
      this._CancelButton.Name = "_CancelButton";
      this._CancelButton.UseVisualStyleBackColor = true;
      this._CancelButton.Click += this.CancelButton_Click;
      // 
      // _DownloadButton
      // 
      resources.ApplyResources(this._DownloadButton, "_DownloadButton");
      this._DownloadButton.Image = global::Icons16.arrow_download;
      this._DownloadButton.Name = "_DownloadButton";
      this._DownloadButton.UseVisualStyleBackColor = true;
      this._DownloadButton.Click += this.UpdateOrDownloadButton_Click;
      // 
      // _UpdateButton
      // 
      resources.ApplyResources(this._UpdateButton, "_UpdateButton");
      this._UpdateButton.Image = global::Icons16.application_control_play;
      this._UpdateButton.Name = "_UpdateButton";
      this._UpdateButton.UseVisualStyleBackColor = true;
      this._UpdateButton.Click += this.UpdateOrDownloadButton_Click;
      // 
      // _UpdateAvailablePanel
      // 
      this._UpdateAvailablePanel.Controls.Add(this._CheckForUpdatesButton);
      this._UpdateAvailablePanel.Controls.Add(this._AutomaticUpdatesAdviceLabel);
      this._UpdateAvailablePanel.Controls.Add(this._AgreeAutoCheckBox);
      this._UpdateAvailablePanel.Controls.Add(this._CloseButton);
      this._UpdateAvailablePanel.Controls.Add(this._AgreeOsCheckBox);
      this._UpdateAvailablePanel.Controls.Add(this._ReleaseNotesTextBox);
      this._UpdateAvailablePanel.Controls.Add(this._ReleaseNotesLabel);
      this._UpdateAvailablePanel.Controls.Add(this._CancelButton);
      this._UpdateAvailablePanel.Controls.Add(this._UpdateButton);
      this._UpdateAvailablePanel.Controls.Add(this._DownloadButton);
      this._UpdateAvailablePanel.Controls.Add(this._DownloadProgressBar);
      this._UpdateAvailablePanel.Controls.Add(this._DownloadInfoLabel);
      resources.ApplyResources(this._UpdateAvailablePanel, "_UpdateAvailablePanel");
      this._UpdateAvailablePanel.Name = "_UpdateAvailablePanel";
      // 
      // _CheckForUpdatesButton
      // 
      resources.ApplyResources(this._CheckForUpdatesButton, "_CheckForUpdatesButton");
      this._CheckForUpdatesButton.Image = global::Icons16.application_control_play;
      this._CheckForUpdatesButton.Name = "_CheckForUpdatesButton";
      this._CheckForUpdatesButton.UseVisualStyleBackColor = true;
      this._CheckForUpdatesButton.Click += this.CheckForUpdatesButton_Click;
      // 
      // _AutomaticUpdatesAdviceLabel
      // 
      resources.ApplyResources(this._AutomaticUpdatesAdviceLabel, "_AutomaticUpdatesAdviceLabel");
      this._AutomaticUpdatesAdviceLabel.BackColor = SystemColors.Window;
      this._AutomaticUpdatesAdviceLabel.BorderStyle = BorderStyle.FixedSingle;
      this._AutomaticUpdatesAdviceLabel.ForeColor = SystemColors.GrayText;
      this._AutomaticUpdatesAdviceLabel.Name = "_AutomaticUpdatesAdviceLabel";
      // 
      // _AgreeAutoCheckBox
      // 
      resources.ApplyResources(this._AgreeAutoCheckBox, "_AgreeAutoCheckBox");
      this._AgreeAutoCheckBox.Name = "_AgreeAutoCheckBox";
      this._AgreeAutoCheckBox.UseVisualStyleBackColor = true;
      // 
      // _AgreeOsCheckBox
      // 
      resources.ApplyResources(this._AgreeOsCheckBox, "_AgreeOsCheckBox");
      this._AgreeOsCheckBox.Name = "_AgreeOsCheckBox";
      this._AgreeOsCheckBox.UseVisualStyleBackColor = true;
      this._AgreeOsCheckBox.CheckedChanged += this.AdmissionCheckboxes_CheckedChanged;
      // 
      // _ReleaseNotesTextBox
      // 
      resources.ApplyResources(this._ReleaseNotesTextBox, "_ReleaseNotesTextBox");
      this._ReleaseNotesTextBox.BackColor = Color.White;
      this._ReleaseNotesTextBox.Name = "_ReleaseNotesTextBox";
      this._ReleaseNotesTextBox.ReadOnly = true;
      this._ReleaseNotesTextBox.TabStop = false;
      // 
      // UpdateInfoDialog
      // 
      this.CancelButton = this._CloseButton;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this._UpdateAvailablePanel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UpdateInfoDialog";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = SizeGripStyle.Show;
      this._UpdateAvailablePanel.ResumeLayout(false);
      this._UpdateAvailablePanel.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Only the components container is disposed here; base.Dispose takes care of the child
      // controls.
      if (disposing)
      {
        if (this.components != null)
        {
          this.components.Dispose();
        }
      }

      base.Dispose(disposing);
    }
  }
}
