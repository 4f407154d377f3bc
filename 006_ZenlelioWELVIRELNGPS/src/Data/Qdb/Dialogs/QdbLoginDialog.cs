using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;

using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.Persistence;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	/// <summary>
	/// Dialog for popping up a credentials requesting to the user.
	/// </summary>
	public class QdbLoginDialog : Form
	{
		#region Fields

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private readonly IContainer components = null;

		/// <summary>
		/// The cancel button.
		/// </summary>
		private Button _CancelButton;

		/// <summary>
		/// The OK button.
		/// </summary>
		private Button _ConnectButton;

		/// <summary>
		/// The label2.
		/// </summary>
		private Label label2;

		/// <summary>
		/// The label1.
		/// </summary>
		private Label label1;

		/// <summary>
		/// The password text box.
		/// </summary>
		private TextBox _PasswordTextBox;

		/// <summary>
		/// The user name combo box
		/// </summary>
		private ComboBox _UserNameComboBox;

		/// <summary>
		/// The remember password check box
		/// </summary>
		private CheckBox _RememberPasswordCheckBox;

		/// <summary>
		/// The login info group box
		/// </summary>
		private HeaderGroupBox _LoginInfoGroupBox;

		/// <summary>
		/// The label login failed
		/// </summary>
		private Label _LabelLoginFailed;

		/// <summary>
		/// The label description
		/// </summary>
		private Label _LabelDescription;

		/// <summary>
		/// The client login data model.
		/// </summary>
		private readonly QdbLoginData _LoginData = QdbLoginData.LoadPasswordList();

		/// <summary>
		/// Indicates whether the dialog is in its initialization state.
		/// </summary>
		private bool _PerformInitialization = true;
		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="QdbLoginDialog" /> class.
		/// </summary>
		public QdbLoginDialog()
		{
			InitializeComponent();
			Globals.Globals.ApplyDefaultControlFont(this);
		}
		#endregion Constructor

		#region Properties

		/// <summary>
		/// Gets or sets the credential.
		/// </summary>
		/// <value>
		/// The credential.
		/// </value>
		public NetworkCredential Credential
		{
			// Built fresh from the current field contents on every read.
			get => new NetworkCredential(_UserNameComboBox.Text, _PasswordTextBox.Text);
			set
			{
				if (value != null)
				{
					_UserNameComboBox.Text = value.UserName;
					_PasswordTextBox.Text = value.Password;
					// Clearing this flag stops OnLoad from overwriting the supplied credential
					// with a stored entry or the Windows user name; a null value leaves the flag
					// set, so OnLoad still fills the fields.
					_PerformInitialization = false;
				}
				else
				{
					_UserNameComboBox.Text = _PasswordTextBox.Text = "";
				}
				// Remember is ticked only for a non-null credential with a non-empty user name.
				_RememberPasswordCheckBox.Checked = value != null && !string.IsNullOrEmpty(value.UserName);
			}
		}

		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>
		/// The URL.
		/// </value>
		public DatabaseConnection Url { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether login failed.
		/// </summary>
		public bool LoginFailed
		{
			// The failure state is nothing more than the warning label's visibility.
			get => _LabelLoginFailed.Visible;
			set { _LabelLoginFailed.Visible = value; }
		}
		#endregion Properties

		/// <summary>
		/// To be used in the report designer if a password is required.
		/// Will hide username and remember login option and change dialog accordingly.
		/// <paramref name="title"/> and <paramref name="description"/> apply to the login dialog.
		/// </summary>
		public void SetOnlyPasswordMode(string title, string description, bool enableUsername)
		{
			Text = title;

			_ConnectButton.Text = "OK";
			_RememberPasswordCheckBox.Checked = false;
			// With the box unchecked and hidden, confirming removes any stored entry for this
			// server and user name.
			_RememberPasswordCheckBox.Visible = false;
			_UserNameComboBox.Enabled = enableUsername;
			if (!string.IsNullOrWhiteSpace(description))
			{
				_LabelDescription.Visible = true;
				_LabelDescription.Text = description;
			}
			else
			{
				_LabelDescription.Visible = false;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Form.Load" /> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Avoids, that we fire too many events.
			_UserNameComboBox.SelectedValueChanged -= UserNameComboBox_SelectedValueChanged;
			_UserNameComboBox.Items.Clear();

			if (Url != null)
			{
				// The title is the localized base text plus the server name.
				Text = ResourceHelper.Get<QdbLoginDialog>("$this.Text") + " - " + Url.Name;
				var accounts = _LoginData.GetUserNamesForUri(Url.DatabaseUrl);
				_UserNameComboBox.Items.AddRange(accounts.Cast<object>().ToArray());
			}

			if (_PerformInitialization)
			{
				// Without a Url there is no stored entry, so the fields fall back to the Windows
				// user name and an empty password.
				var loginEntry = Url != null ? _LoginData.GetEntryForUri(Url.DatabaseUrl) : null;
				if (loginEntry == null)
				{
					_UserNameComboBox.Text = Environment.UserName;
					_PasswordTextBox.Text = string.Empty;
				}
				else
				{
					_UserNameComboBox.Text = loginEntry.UserName;
					_PasswordTextBox.Text = loginEntry.Password;
					_RememberPasswordCheckBox.Checked = true;
				}
			}

			// The handler is attached only after the fields are filled, so the text assignments
			// above cannot trigger it and replace the password.
			_UserNameComboBox.SelectedValueChanged += UserNameComboBox_SelectedValueChanged;
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Form.Closed" /> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Saved on every close, whatever the dialog result, so changes made by the Connect
			// click are written out.
			_LoginData.SavePasswordList();
		}

		/// <summary>
		/// Handles the Click event of the ConnectButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void ConnectButton_Click(object sender, EventArgs e)
		{
			// Without a Url nothing is stored or removed, but the button's DialogResult still
			// closes the dialog with OK.
			if (Url == null)
			{
				return;
			}
			if (_RememberPasswordCheckBox.Checked)
			{
				_LoginData.Add(Url.DatabaseUrl, _UserNameComboBox.Text, _PasswordTextBox.Text);
			}
			else
			{
				// Unticking Remember forgets any stored password for this server and user name.
				_LoginData.Remove(Url.DatabaseUrl, _UserNameComboBox.Text);
			}
		}

		/// <summary>
		/// Handles the SelectedValueChanged event of the UserNameComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		private void UserNameComboBox_SelectedValueChanged(object sender, EventArgs e)
		{
			string password = Url != null ? _LoginData.GetPassword(Url.DatabaseUrl, _UserNameComboBox.Text) : null;
			_PasswordTextBox.Text = password ?? string.Empty;
			// Remember follows whether a stored password was found; an empty stored password
			// counts as not remembered.
			_RememberPasswordCheckBox.Checked = !string.IsNullOrEmpty(_PasswordTextBox.Text);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(QdbLoginDialog));
			_LoginInfoGroupBox = new HeaderGroupBox();
			_RememberPasswordCheckBox = new CheckBox();
			_PasswordTextBox = new TextBox();
			label1 = new Label();
			_UserNameComboBox = new ComboBox();
			label2 = new Label();
			_CancelButton = new Button();
			_ConnectButton = new Button();
			_LabelLoginFailed = new Label();
			_LabelDescription = new Label();
			var headerGroupBox2 = new HeaderGroupBox();
			var pictureBox = new PictureBox();
			((ISupportInitialize)(pictureBox)).BeginInit();
			_LoginInfoGroupBox.SuspendLayout();
			SuspendLayout();
			// 
			// headerGroupBox2
			// 
			resources.ApplyResources(headerGroupBox2, "headerGroupBox2");
			headerGroupBox2.Name = "headerGroupBox2";
			headerGroupBox2.TabStop = false;
			// 
			// _PictureBox
			// 
			pictureBox.Image = Icons48.security_lock;
			resources.ApplyResources(pictureBox, "_PictureBox");
			pictureBox.Name = "_PictureBox";
			pictureBox.TabStop = false;
			// 
			// _LoginInfoGroupBox
			// 
			_LoginInfoGroupBox.Controls.Add(pictureBox);
			_LoginInfoGroupBox.Controls.Add(_RememberPasswordCheckBox);
			_LoginInfoGroupBox.Controls.Add(_PasswordTextBox);
			_LoginInfoGroupBox.Controls.Add(label1);
			_LoginInfoGroupBox.Controls.Add(_UserNameComboBox);
			_LoginInfoGroupBox.Controls.Add(label2);
			resources.ApplyResources(_LoginInfoGroupBox, "_LoginInfoGroupBox");
			_LoginInfoGroupBox.Name = "_LoginInfoGroupBox";
			_LoginInfoGroupBox.TabStop = false;
			// 
			// _RememberPasswordCheckBox
			// 
			resources.ApplyResources(_RememberPasswordCheckBox, "_RememberPasswordCheckBox");
			_RememberPasswordCheckBox.Name = "_RememberPasswordCheckBox";
			_RememberPasswordCheckBox.UseVisualStyleBackColor = true;
			// 
			// _PasswordTextBox
			// 
			resources.ApplyResources(_PasswordTextBox, "_PasswordTextBox");
			_PasswordTextBox.Name = "_PasswordTextBox";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _UserNameComboBox
			// 
			resources.ApplyResources(_UserNameComboBox, "_UserNameComboBox");
			_UserNameComboBox.FormattingEnabled = true;
			_UserNameComboBox.Name = "_UserNameComboBox";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// _CancelButton
			// 
			resources.ApplyResources(_CancelButton, "_CancelButton");
			_CancelButton.DialogResult = DialogResult.Cancel;
			_CancelButton.Name = "_CancelButton";
			// 
			// _ConnectButton
			// 
			resources.ApplyResources(_ConnectButton, "_ConnectButton");
			_ConnectButton.DialogResult = DialogResult.OK;
			_ConnectButton.Name = "_ConnectButton";
			_ConnectButton.Click += ConnectButton_Click;
			// 
			// _LabelLoginFailed
			// 
			_LabelLoginFailed.ForeColor = System.Drawing.Color.Red;
			resources.ApplyResources(_LabelLoginFailed, "_LabelLoginFailed");
			_LabelLoginFailed.Name = "_LabelLoginFailed";
			// 
			// _LabelDescription
			// 
			resources.ApplyResources(_LabelDescription, "_LabelDescription");
			_LabelDescription.Name = "_LabelDescription";
			// 
			// QdbLoginDialog
			// 
			AcceptButton = _ConnectButton;
			resources.ApplyResources(this, "$this");
			CancelButton = _CancelButton;
			Controls.Add(_LabelLoginFailed);
			Controls.Add(headerGroupBox2);
			Controls.Add(_ConnectButton);
			Controls.Add(_CancelButton);
			Controls.Add(_LoginInfoGroupBox);
			Controls.Add(_LabelDescription);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "QdbLoginDialog";
			ShowInTaskbar = false;
			((ISupportInitialize)(pictureBox)).EndInit();
			_LoginInfoGroupBox.ResumeLayout(false);
			_LoginInfoGroupBox.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion Windows Form Designer generated code
	}
}
