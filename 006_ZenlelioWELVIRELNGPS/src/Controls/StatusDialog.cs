using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	/// <summary>
	/// Modal dialog that runs a piece of work in the background and shows the message and the
	/// progress that the work reports through <see cref="Notifier"/>. It closes itself when the
	/// work ends. The cancel button sets <see cref="CancelEventArgs.Cancel"/> of the arguments
	/// handed to the work, which decides itself when to stop.
	/// </summary>
	public class StatusDialog : Form
	{
		#region members

		private readonly Label _MessageLabel;
		private readonly ProgressBar _ProgressBar;
		private readonly Button _CancelButton;
		private readonly CancelEventArgs _CancelArgs = new CancelEventArgs();

		private CancelEventHandler _Work;
		private bool _WorkDone;

		#endregion

		#region constructors

		public StatusDialog()
		{
			Notifier = new Notifier();

			Text = Application.ProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 110);

			_MessageLabel = new Label { AutoEllipsis = true, Location = new Point(12, 12), Size = new Size(396, 36) };
			_ProgressBar = new ProgressBar { Location = new Point(12, 50), Size = new Size(396, 18), Minimum = 0, Maximum = 100, Style = ProgressBarStyle.Marquee };
			_CancelButton = new Button { Text = ResourceHelper.Get<StatusDialog>("Cancel"), Location = new Point(333, 76), Size = new Size(75, 25), DialogResult = DialogResult.None };
			_CancelButton.Click += CancelButton_Click;

			Controls.Add(_MessageLabel);
			Controls.Add(_ProgressBar);
			Controls.Add(_CancelButton);

			Notifier.MessageChanged += (s, e) => UpdateFromNotifier();
			Notifier.ProgressChanged += (s, e) => UpdateFromNotifier();
			Notifier.ProgressModeChanged += (s, e) => UpdateFromNotifier();
		}

		#endregion

		#region properties

		/// <summary>
		/// Takes the reports of the work; they show in the dialog.
		/// </summary>
		public Notifier Notifier { get; }

		public bool CancelButtonVisible
		{
			get => _CancelButton.Visible;
			set => _CancelButton.Visible = value;
		}

		public bool CancelButtonEnabled
		{
			get => _CancelButton.Enabled;
			set => _CancelButton.Enabled = value;
		}

		public bool ProgressVisible
		{
			get => _ProgressBar.Visible;
			set => _ProgressBar.Visible = value;
		}

		/// <summary>
		/// Whether the user asked to cancel.
		/// </summary>
		public bool Cancelled => _CancelArgs.Cancel;

		#endregion

		#region methods

		/// <summary>
		/// Sets the work that runs when the dialog is shown.
		/// </summary>
		public void Initialize(CancelEventHandler work)
		{
			_Work = work ?? throw new ArgumentNullException(nameof(work));
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if (_Work == null)
			{
				_WorkDone = true;
				Close();
				return;
			}

			UpdateFromNotifier();

			// The work owns its errors (the callers catch and show them); one that escapes is
			// passed to the notifier, so the dialog still closes.
			Task.Run(() =>
			{
				try
				{
					_Work(this, _CancelArgs);
				}
				catch (Exception ex)
				{
					Notifier.Error(ex);
				}
			}).ContinueWith(t => BeginInvoke(new Action(WorkFinished)), TaskScheduler.Default);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing by hand (Alt+F4) while the work runs counts as cancel; the dialog then
			// stays until the work has stopped.
			if (!_WorkDone)
			{
				e.Cancel = true;
				if (CancelButtonVisible && CancelButtonEnabled)
					_CancelArgs.Cancel = true;
			}

			base.OnFormClosing(e);
		}

		private void WorkFinished()
		{
			_WorkDone = true;
			DialogResult = _CancelArgs.Cancel ? DialogResult.Cancel : DialogResult.OK;
			Close();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			_CancelArgs.Cancel = true;
			_CancelButton.Enabled = false;
		}

		private void UpdateFromNotifier()
		{
			if (IsDisposed || !IsHandleCreated)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(UpdateFromNotifier));
				return;
			}

			_MessageLabel.Text = Notifier.Message ?? string.Empty;

			if (Notifier.ProgressMode == ProgressMode.Indeterminate)
			{
				_ProgressBar.Style = ProgressBarStyle.Marquee;
			}
			else
			{
				_ProgressBar.Style = ProgressBarStyle.Continuous;
				_ProgressBar.Value = Math.Max(0, Math.Min(100, (int)Math.Round(Notifier.Progress)));
			}
		}

		#endregion
	}
}
