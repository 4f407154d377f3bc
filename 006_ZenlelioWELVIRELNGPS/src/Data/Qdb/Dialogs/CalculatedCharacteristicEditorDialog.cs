/*
 * Edits the formula of a calculated characteristic, either for an existing characteristic or for a
 * new one named in the dialog. The formula can be built from two characteristics, each with an
 * optional numeric factor, joined by an operator. Changes to those controls are turned into text
 * by CreateFormula and written to _NewFormulaTextBox. Text typed there is parsed back into the
 * controls by UpdateGui, one second after the last keystroke or when the box loses focus. The
 * _EventsEnabled counter stops these two directions from triggering each other. Characteristics
 * and the parent path are picked from an inspection plan tree shown in a popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using PathInformation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	public class CalculatedCharacteristicEditorDialog : Form
	{
		#region Members

		private readonly FilteringInspectionPlanModel _InspectionPlanModel;
		private readonly InspectionPlanTreeView _TreeView;
		private PathInformation _Char1;
		private PathInformation _Char2;
		private PathInformation _ParentPath;
		private MathInterpreter _Interpreter;
		private string _Formula = "";
		/// <summary>
		/// Suspension depth. It is zero when idle, and each SuspendEvents lowers it by one.
		/// Handlers only act while it is &gt;= 0, so any nested suspension silences them until
		/// every matching ResumeEvents has run.
		/// </summary>
		private int _EventsEnabled;
		private PopupControlContainer _Popup;
		/// <summary>
		/// The same instance is given to the FilteringInspectionPlanModel.
		/// FilterEditBox_TextChanged and OnShown change its properties in place rather than
		/// replacing it.
		/// </summary>
		private readonly Filter _ActiveFilter = new Filter();
		/// <summary>
		/// In create mode this stays null until NameTextBox_TextChanged accepts a unique, non-empty
		/// name. In edit mode it is the path passed to the constructor.
		/// </summary>
		private PathInformation _Characteristic;
		private bool _CreateCharacteristic;

		#endregion

		#region Controls

		private Button _OkButton;
		private GroupBox _Char1GroupBox;
		private GroupBox _Char2GroupBox;
		private GroupBox _UiGroupBox;
		private Label _Char1FactorLabel;
		private Label _OperatorLabel;
		private Label _Char1Label;
		private Label _Char2Label;
		private Label _Char2FactorLabel;
		private DoubleTextBox _Char1FactorNumericEditBox;
		private DoubleTextBox _Char2FactorNumericEditBox;
		private ComboBox _OperatorComboBox;
		private TextBox _GivenFormulaTextBox;
		private TextBox _NewFormulaTextBox;
		private Label label1;
		private Label label2;
		private Button _ClearButton;
		private CheckBox _Char1RelativeCheckBox;
		private CheckBox _Char2RelativeCheckBox;
		private Button _CancelButton;
		private ComboBox _Char1EditBox;
		private ComboBox _Char2EditBox;
		private ToolTip _ToolTip;
		private TextBox _FilterEditBox;
		private Label label3;
		private Timer _FormulaParseTimer;
		private ElementHost _ElementHost;
		private IContainer components;
		private Panel _EditNamePanel;
		private TextBox _NameTextBox;
		private Label _PointNameLabel;
		private Panel _BottomPanel;
		private Panel _NewFormulaPanel;
		private Panel _GivenFormulaPanel;
		private GroupBox uiGroupBox1;
		private Panel _EditFormulaPanel;
		private ErrorProvider _ErrorProvider;
		private Label label4;
		private ComboBox _ParentPathEditBox;

		#endregion

		#region Constructors

		/// <summary>
		/// A null characteristic selects create mode. ParentPart is parentPath itself when that is
		/// a part, otherwise its enclosing part. It later limits which parent paths may be chosen
		/// and, outside editor mode, the tree's root.
		/// </summary>
		public CalculatedCharacteristicEditorDialog( AbstractInspectionPlanModel model, PathInformation parentPath, PathInformation characteristic, bool editorMode )
		{
			InitializeComponent();
			Globals.Globals.ApplyDefaultControlFont( this );
			_OperatorComboBox.SelectedIndex = 0;
			if (characteristic == null)
			{
				_CreateCharacteristic = true;
			}
			else
			{
				_Characteristic = characteristic;
			}

			_Interpreter = model.CreateLookupService().CreateMathInterpreter(null);
			_TreeView = new InspectionPlanTreeView
			{
				MultiSelect = false,
				ShowRawDataOverlays = false,
				ShowCheckBoxes = false
			};
			_TreeView.SelectionChanged += TreeView_SelectionChanged;
			_TreeView.ItemDoubleClickEvent += TreeView_NodeDoubleClicked;

			_ElementHost.Child = _TreeView;
			if (model != null)
			{
				_InspectionPlanModel = new FilteringInspectionPlanModel(model, _ActiveFilter);
				_TreeView.Model = _InspectionPlanModel;
			}

			// Adding _ElementHost to the popup takes it out of the form's own Controls. From here
			// on the tree appears only inside the top-level popup.
			_Popup = new PopupControlContainer();
			_Popup.TopLevel = true;
			_Popup.Visible = false;
			_Popup.Controls.Add(_ElementHost);
			_Popup.Width = 300;
			_Popup.Height = 300;
			_ElementHost.Dock = DockStyle.Fill;
			_ElementHost.Visible = true;
			Controls.Add(_Popup);

			ParentPart = parentPath.Type == InspectionPlanEntity.Part ? parentPath : parentPath.ParentPartPath;
			ParentPath = parentPath;
			EditorMode = editorMode;
		}

		#endregion

		#region Properties

		public string EditName
		{
			get { return _NameTextBox.Text; }
		}

		public bool EditorMode { get; private set; }

		/// <summary>
		/// When no path is set, each call builds a new path with a fresh GUID name under
		/// ParentPath. It still serves as the reference for relative paths and for parsing.
		/// </summary>
		public PathInformation Characteristic
		{
			get
			{
				return _Characteristic ?? PathInformation.Combine(ParentPath, new PathElement(InspectionPlanEntity.Char, Guid.NewGuid().ToString()));
			}
		}

		/// <summary>
		/// The setter also writes the path into _ParentPathEditBox, truncated to 80 characters.
		/// That text change raises FormulaChanged.
		/// </summary>
		public PathInformation ParentPath
		{
			get { return _ParentPath; }
			private set
			{
				_ParentPath = value;
				_ParentPathEditBox.Text = _ParentPath != null ? _ParentPath.ToString().Truncate(80) : "";
			}
		}

		public PathInformation ParentPart { set; get; }

		/// <summary>
		/// Null is stored as an empty string. Both formula boxes are rewritten only when the value
		/// actually differs, so the read-only box keeps showing the formula as it was given.
		/// </summary>
		public string Formula
		{
			get { return _Formula; }
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (value != _Formula)
				{
					_Formula = value;
					_GivenFormulaTextBox.Text = _Formula;
					_NewFormulaTextBox.Text = _Formula;
				}
			}
		}

		/// <summary>
		/// Setting this also sets the edit box text. That raises CharEditBox_TextChanged and
		/// regenerates the formula unless events are suspended.
		/// </summary>
		public PathInformation Characteristic1
		{
			get { return _Char1; }
			set
			{
				_Char1 = value;
				_Char1EditBox.Text = _Char1 != null ? _Char1.Name : "";
			}
		}

		public PathInformation Characteristic2
		{
			get { return _Char2; }
			set
			{
				_Char2 = value;
				_Char2EditBox.Text = _Char2 != null ? _Char2.Name : "";
			}
		}

		#endregion

		#region Eventhandler

		/// <summary>
		/// Only acts in create mode. It clears _Characteristic first, so the OK button is enabled
		/// only once the trimmed name is non-empty and unique under ParentPath. Without a base
		/// model, the path stays null and OK stays disabled.
		/// </summary>
		private void NameTextBox_TextChanged( object sender, EventArgs e )
		{

			if (_CreateCharacteristic==false)
			{
				return;
			}

			_Characteristic = null;
			if (_InspectionPlanModel?.BaseModel != null)
			{
				if (string.IsNullOrEmpty(_NameTextBox.Text))
				{
					_ErrorProvider.SetError(_NameTextBox, ResourceHelper.Get<QdbResources>("EmptyName"));
				}
				else if (!IsUnique(_NameTextBox.Text.Trim(), out _))
				{
					_ErrorProvider.SetError(_NameTextBox, ResourceHelper.Get<QdbResources>("NameAlreadyExists"));
				}
				else
				{
					_ErrorProvider.SetError(_NameTextBox, string.Empty);
					_Characteristic = PathInformation.Combine(ParentPath, new PathElement(InspectionPlanEntity.Char, _NameTextBox.Text.Trim()));
				}
			}
			_OkButton.Enabled = _Characteristic != null;
		}

		/// <summary>
		/// Tries "name", then "name (1)", "name (2)" and so on until no child with that name exists
		/// under ParentPath. For example, if "Diff" and "Diff (1)" exist, unique becomes "Diff (2)"
		/// and the result is false. It returns true only when the name itself was free; the lookup
		/// is skipped when ParentPath has no children.
		/// </summary>
		private bool IsUnique( string name, out string unique )
		{
			bool rc = true;
			unique = name;
			if (_InspectionPlanModel?.BaseModel.HasChildren(ParentPath) != InspectionPlanEntityChildrenState.None)
			{
				int i = 0;
				while (_InspectionPlanModel?.BaseModel[ParentPath + new PathInformation(PathElement.Char(unique))] != null)
				{
					i++;
					unique = name + " (" + i + ")";
				}
				rc = (i == 0);
			}
			return rc;
		}

		/// <summary>
		/// Rebuilds the controls from _Formula. The operands are assigned to the fields directly,
		/// and the boxes are filled at the end. The suspension keeps each control change from
		/// regenerating the text halfway through.
		/// </summary>
		private void UpdateGui()
		{
			SuspendEvents();

			ClearGui();

			_ParentPathEditBox.Enabled = _CreateCharacteristic;

			Text = _CreateCharacteristic? ResourceHelper.Get<QdbResources>("CreateCalculatedCharacteristic") : _Characteristic.Name;
			// The given-formula panel and Clear button appear only when editing, and the name
			// panel only when creating.
			_GivenFormulaPanel.Visible = _ClearButton.Visible = !_CreateCharacteristic;
			_EditNamePanel.Visible = _CreateCharacteristic;
			_OkButton.Enabled = !_CreateCharacteristic || _Characteristic != null;

			if (Formula.Length > 0)
			{
				MathElement parseTree = null;
				try
				{
					_Interpreter.Parse(_Formula, Characteristic);
					parseTree = _Interpreter.ParseTree;
					_ErrorProvider.SetError(_NewFormulaTextBox, string.Empty);
				}
				catch
				{
					_ErrorProvider.SetError(_NewFormulaTextBox, ResourceHelper.Get<QdbResources>("FormulaError"));
				}

				// First this tries the shape "{A} op {B}", with two plain characteristic arguments
				// and both factors reset to 1. If a cast fails, the fallback treats each argument
				// as either a plain characteristic or a two-argument node holding a Number and a
				// characteristic in either order, as in "2 * {A}" or "{A} * 2". A tree of neither
				// shape leaves the fields as far as they were assigned.
				if (parseTree != null)
				{
					IInspectionPlanLookupService service = _InspectionPlanModel?.CreateLookupService();
					try
					{
						_OperatorComboBox.SelectedItem = ((Function)parseTree).Name;
						_Char1 = service.CorrectPath(((Characteristic)(parseTree.Arguments[0])).Path);
						_Char2 = service.CorrectPath(((Characteristic)(parseTree.Arguments[1])).Path);
						_Char1FactorNumericEditBox.Value = 1.0;
						_Char2FactorNumericEditBox.Value = 1.0;
					}
					catch
					{
						try
						{
							_OperatorComboBox.SelectedItem = ((Function)parseTree).Name;

							Characteristic char1 = null;
							if (parseTree.Arguments[0].Arguments != null)
							{
								if (parseTree.Arguments[0].Arguments[0] is Number)
								{
									char1 = parseTree.Arguments[0].Arguments[1] as Characteristic;
									_Char1FactorNumericEditBox.Value = ((Number)(parseTree.Arguments[0].Arguments[0])).Figure;
								}
								else
								{
									char1 = parseTree.Arguments[0].Arguments[0] as Characteristic;
									_Char1FactorNumericEditBox.Value = ((Number)(parseTree.Arguments[0].Arguments[1])).Figure;
								}
							}
							else
							{
								char1 = parseTree.Arguments[0] as Characteristic;
							}

							Characteristic char2 = null;
							if (parseTree.Arguments[1].Arguments != null)
							{
								if (parseTree.Arguments[1].Arguments[0] is Number)
								{
									char2 = parseTree.Arguments[1].Arguments[1] as Characteristic;
									_Char2FactorNumericEditBox.Value = ((Number)(parseTree.Arguments[1].Arguments[0])).Figure;
								}
								else
								{
									char2 = parseTree.Arguments[1].Arguments[0] as Characteristic;
									_Char2FactorNumericEditBox.Value = ((Number)(parseTree.Arguments[1].Arguments[1])).Figure;
								}
							}
							else
							{
								char2 = parseTree.Arguments[1] as Characteristic;
							}

							if (char1 != null)
							{
								_Char1 = service.CorrectPath(char1.Path);
								_Char1EditBox.Text = _Char1.Name;
							}

							if (char2 != null)
							{
								_Char2 = service.CorrectPath(char2.Path);
								_Char2EditBox.Text = _Char2.Name;
							}
						}
						catch
						{
						}
					}
				}
			}

			// This also runs for an empty formula, and then shows whatever operands the fields
			// already hold.
			_Char1EditBox.Text = _Char1 != null ? _Char1.Name : "";
			_Char2EditBox.Text = _Char2 != null ? _Char2.Name : "";

			ResumeEvents();

			// This only regenerates the text when the counter is back at zero. When UpdateGui is
			// called from FormulaParseTimer_Tick, the outer suspension keeps it at -1, so the text
			// the user typed is not replaced.
			FormulaChanged(this, EventArgs.Empty);
		}

		private void UpdateTooltips()
		{
			_ToolTip.SetToolTip(_Char1EditBox, _Char1 != null ? _Char1.ToString() : null);
			_ToolTip.SetToolTip(_Char2EditBox, _Char2 != null ? _Char2.ToString() : null);
		}

		/// <summary>
		/// Resets only the controls; the _Char1 and _Char2 fields keep their values.
		/// </summary>
		private void ClearGui()
		{
			_Char1EditBox.Text = null;
			_Char1FactorNumericEditBox.Value = 1.0;
			_Char1RelativeCheckBox.Checked = true;
			_Char2EditBox.Text = null;
			_Char2FactorNumericEditBox.Value = 1.0;
			_Char2RelativeCheckBox.Checked = true;
			_OperatorComboBox.SelectedIndex = 0;
			_NewFormulaTextBox.Text = "";
		}

		/// <summary>
		/// Takes the text box content as it is, without regenerating it. The designer gives this
		/// button DialogResult.OK, so Close ends the dialog with OK.
		/// </summary>
		private void OkButton_Click( object sender, EventArgs e )
		{
			_Formula = _NewFormulaTextBox.Text;
			Close();
		}

		/// <summary>
		/// Produces "[f * ]{path1} op [f * ]{path2}". Factors are written in invariant culture and
		/// left out when equal to 1; the first factor is compared with a 1e-12 tolerance and the
		/// second exactly. Null or root operands are skipped. The operator is added only when a
		/// first part exists, so with only the second operand set the result is just "{path2}". For
		/// example, factor 2.5 on A and 1 on B gives "2.5 * {A} op {B}".
		/// </summary>
		private string CreateFormula()
		{
			StringBuilder Formula = new StringBuilder();

			if (_Char1 != null && !_Char1.IsRoot)
			{
				double factor = _Char1FactorNumericEditBox.Value;
				if (!DoubleCompareExtensions.IsEqualTo(factor, 1.0, 1e-12))
				{
					Formula.Append(factor.ToString(CultureInfo.InvariantCulture));
					Formula.Append(" * ");
				}

				Formula.Append("{");
				if (_Char1RelativeCheckBox.Checked)
				{
					Formula.Append(PathInformationExtension.AsRelativePathStringWithEscapingTo(_Char1, Characteristic));
				}
				else
				{
					Formula.Append(PathInformationExtension.ToStringWithEscapingAndRoot(_Char1));
				}
				Formula.Append("}");
			}

			if (_Char2 != null && !_Char2.IsRoot)
			{
				if (Formula.Length > 0)
				{
					Formula.Append(" ");
					Formula.Append(_OperatorComboBox.Text);
					Formula.Append(" ");
				}

				double factor = _Char2FactorNumericEditBox.Value;
				if (factor != 1.0)
				{
					Formula.Append(factor.ToString(CultureInfo.InvariantCulture));
					Formula.Append(" * ");
				}

				Formula.Append("{");
				if (_Char2RelativeCheckBox.Checked)
				{
					Formula.Append(PathInformationExtension.AsRelativePathStringWithEscapingTo(_Char2, Characteristic));
				}
				else
				{
					Formula.Append(PathInformationExtension.ToStringWithEscapingAndRoot(_Char2));
				}
				Formula.Append("}");
			}

			return Formula.ToString();
		}

		private void CharEditBox_TextChanged( object sender, EventArgs e )
		{
			UpdateTooltips();
			FormulaChanged(sender, e);
		}

		/// <summary>
		/// This is wired to the operator, factor, relative-check and path boxes. Writing the text
		/// while suspended keeps NewFormulaTextBox_TextChanged from restarting the parse timer,
		/// which would otherwise parse the generated text back.
		/// </summary>
		private void FormulaChanged( object sender, EventArgs e )
		{
			if (_EventsEnabled >= 0)
			{
				SuspendEvents();
				_NewFormulaTextBox.Text = CreateFormula();
				ResumeEvents();
			}
		}

		private void ClearButton_Click( object sender, EventArgs e )
		{
			SuspendEvents();
			ClearGui();
			ResumeEvents();
		}

		private void CancelButton_Click( object sender, EventArgs e )
		{
			Close();
		}

		/// <summary>
		/// Handles clicks on the three combo boxes. Popup.Tag records which box asked, so the
		/// double-click handler knows where to store the choice. The popup opens just below that
		/// box and is 300 wide, or as wide as the parent path box. With no current path, the tree
		/// opens at ParentPath.
		/// </summary>
		private void EditBox_ButtonClick( object sender, EventArgs e )
		{
			Point pos = Point.Empty;
			PathInformation path = null;
			int width = 300;
			if (sender == _Char1EditBox)
			{
				path = _Char1;
				_Popup.Tag = _Char1EditBox;
				pos = _Char1EditBox.PointToScreen(new Point(0, _Char1EditBox.Height));
			}

			else if (sender == _Char2EditBox)
			{
				path = _Char2;
				_Popup.Tag = _Char2EditBox;
				pos = _Char2EditBox.PointToScreen(new Point(0, _Char2EditBox.Height));
			}
			else if (sender == _ParentPathEditBox)
			{
				path = ParentPath;
				_Popup.Tag = _ParentPathEditBox;
				pos = _ParentPathEditBox.PointToScreen(new Point(0, _ParentPathEditBox.Height));
				width = _ParentPathEditBox.Width;
			}

			if (path != null)
			{
				_TreeView.ExpandPaths( new[] {path}, false, true );
				_TreeView.SelectedPaths = new[] { path };
			}
			else
			{
				_TreeView.ExpandPaths( new[] { ParentPath }, true, true );
				_TreeView.SelectedPaths = new[] { ParentPath };
			}

			_Popup.Width = width;
			_Popup.ShowPopup(pos);
			_TreeView.Focus();
		}

		/// <summary>
		/// Only characteristic nodes are accepted for the operand boxes, and only paths below
		/// ParentPart for the parent box. Any other double-click leaves the popup open.
		/// </summary>
		private void TreeView_NodeDoubleClicked( object sender, EventArgs e )
		{
			if (_Popup != null && _TreeView.SelectedPaths.Length == 1)
			{
				if (_Popup.Tag == _Char1EditBox && _TreeView.SelectedPaths[0].Type == InspectionPlanEntity.Char)
				{
					_Char1 = _TreeView.SelectedPaths[0];
					_Char1EditBox.Text = _Char1.Name;
					_Popup.HidePopup();
				}
				else if (_Popup.Tag == _Char2EditBox && _TreeView.SelectedPaths[0].Type == InspectionPlanEntity.Char)
				{
					_Char2 = _TreeView.SelectedPaths[0];
					_Char2EditBox.Text = _Char2.Name;
					_Popup.HidePopup();
				}
				else if ( _Popup.Tag == _ParentPathEditBox && _TreeView.SelectedPaths[0].IsBelow(ParentPart))
				{
					ParentPath = _TreeView.SelectedPaths[0];
					_Popup.HidePopup();
				}
			}
		}

		/// <summary>
		/// Removes the characteristic being edited from the tree selection, so it can't be picked
		/// as one of its own operands.
		/// </summary>
		private void TreeView_SelectionChanged( object sender, EventArgs e )
		{
			List<PathInformation> sels = new List<PathInformation>(_TreeView.SelectedPaths);
			if (_Characteristic != null && sels.Remove(_Characteristic))
			{
				_TreeView.SelectedPaths = sels.ToArray();
			}
		}

		private void FilterEditBox_TextChanged( object sender, EventArgs e )
		{
			_ActiveFilter.CharacteristicName = _FilterEditBox.Text;
		}

		/// <summary>
		/// Each keystroke restarts the timer (1000 ms interval), so parsing happens one second
		/// after the last change. Text written during suspension does not start it.
		/// </summary>
		private void NewFormulaTextBox_TextChanged( object sender, EventArgs e )
		{
			if (_EventsEnabled >= 0)
			{
				_FormulaParseTimer.Stop();
				_FormulaParseTimer.Start();
			}
		}

		/// <summary>
		/// Parses at once instead of waiting for the timer.
		/// </summary>
		private void NewFormulaTextBox_LostFocus( object sender, EventArgs e )
		{
			FormulaParseTimer_Tick(sender, e);
		}

		/// <summary>
		/// Stopping first makes the timer fire once per burst of typing. The text and caret are
		/// saved because UpdateGui's ClearGui empties the box. Restoring the exact text keeps what
		/// the user typed instead of the regenerated form.
		/// </summary>
		private void FormulaParseTimer_Tick( object sender, EventArgs e )
		{
			_FormulaParseTimer.Stop();
			if (_EventsEnabled >= 0)
			{
				SuspendEvents();
				string formula = _NewFormulaTextBox.Text;
				int selStart = _NewFormulaTextBox.SelectionStart;
				_Formula = formula;
				UpdateGui();
				_Formula = _NewFormulaTextBox.Text = formula;
				_NewFormulaTextBox.SelectionStart = selStart;
				ResumeEvents();
			}
		}

		private void SuspendEvents()
		{
			_EventsEnabled--;
		}

		private void ResumeEvents()
		{
			_EventsEnabled++;
		}

		/// <summary>
		/// UpdateGui runs first so the controls reflect a Formula set before showing. A name
		/// already taken is replaced by its numbered variant, which raises TextChanged. Otherwise
		/// the handler is called directly so the error mark and OK state start out correct.
		/// </summary>
		protected override void OnShown( EventArgs e )
		{
			UpdateGui();

			base.OnShown(e);

			if (false == IsUnique(_NameTextBox.Text, out string name))
				_NameTextBox.Text = name;
			else
				NameTextBox_TextChanged(this, EventArgs.Empty);

			if (_CreateCharacteristic)
			{
				_NameTextBox.Focus();
			}
			else
			{
				_NewFormulaTextBox.Focus();
			}

			// Outside editor mode, the tree is limited to ParentPart's own part.
			if (!EditorMode)
			{
				_ActiveFilter.Root = ParentPart;
				_ActiveFilter.RootPartOnly = true;
			}
		}


		#endregion

		#region Designer

		/// <summary>
		/// Designer layout and event wiring. The three path combo boxes get a drop-down size of 1,
		/// so their own list barely shows and a click opens the tree popup through
		/// EditBox_ButtonClick. The parse timer interval of 1000 ms sets the typing delay.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CalculatedCharacteristicEditorDialog));
			_EditFormulaPanel = new Panel();
			_OperatorLabel = new Label();
			label3 = new Label();
			_OperatorComboBox = new ComboBox();
			_FilterEditBox = new TextBox();
			_Char2GroupBox = new GroupBox();
			_Char2EditBox = new ComboBox();
			_Char2RelativeCheckBox = new CheckBox();
			_Char2FactorNumericEditBox = new DoubleTextBox();
			_Char2Label = new Label();
			_Char2FactorLabel = new Label();
			_Char1GroupBox = new GroupBox();
			_Char1EditBox = new ComboBox();
			_Char1RelativeCheckBox = new CheckBox();
			_Char1FactorNumericEditBox = new DoubleTextBox();
			_Char1Label = new Label();
			_Char1FactorLabel = new Label();
			_OkButton = new Button();
			_CancelButton = new Button();
			_UiGroupBox = new GroupBox();
			label1 = new Label();
			label2 = new Label();
			_GivenFormulaTextBox = new TextBox();
			_NewFormulaTextBox = new TextBox();
			_ClearButton = new Button();
			_ToolTip = new ToolTip(components);
			_ElementHost = new ElementHost();
			_EditNamePanel = new Panel();
			label4 = new Label();
			_ParentPathEditBox = new ComboBox();
			uiGroupBox1 = new GroupBox();
			_NameTextBox = new TextBox();
			_PointNameLabel = new Label();
			_BottomPanel = new Panel();
			_NewFormulaPanel = new Panel();
			_GivenFormulaPanel = new Panel();
			_FormulaParseTimer = new Timer(components);
			_ErrorProvider = new ErrorProvider(components);
			_EditFormulaPanel.SuspendLayout();
			_Char2GroupBox.SuspendLayout();
			_Char1GroupBox.SuspendLayout();
			_EditNamePanel.SuspendLayout();
			_BottomPanel.SuspendLayout();
			_NewFormulaPanel.SuspendLayout();
			_GivenFormulaPanel.SuspendLayout();
			((ISupportInitialize)_ErrorProvider).BeginInit();
			SuspendLayout();

			// _EditFormulaPanel
			_EditFormulaPanel.Controls.Add(_OperatorLabel);
			_EditFormulaPanel.Controls.Add(label3);
			_EditFormulaPanel.Controls.Add(_OperatorComboBox);
			_EditFormulaPanel.Controls.Add(_FilterEditBox);
			_EditFormulaPanel.Controls.Add(_Char2GroupBox);
			_EditFormulaPanel.Controls.Add(_Char1GroupBox);
			resources.ApplyResources(_EditFormulaPanel, "_EditFormulaPanel");
			_EditFormulaPanel.Name = "_EditFormulaPanel";

			// _OperatorLabel
			resources.ApplyResources(_OperatorLabel, "_OperatorLabel");
			_OperatorLabel.Name = "_OperatorLabel";

			// label3
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";

			// _OperatorComboBox
			resources.ApplyResources(_OperatorComboBox, "_OperatorComboBox");
			_OperatorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_OperatorComboBox.Items.AddRange(new object[]
			{
				resources.GetString("_OperatorComboBox.Items"),
				resources.GetString("_OperatorComboBox.Items1")
			});
			_OperatorComboBox.Name = "_OperatorComboBox";
			_OperatorComboBox.SelectedValueChanged += FormulaChanged;

			// _FilterEditBox
			resources.ApplyResources(_FilterEditBox, "_FilterEditBox");
			_FilterEditBox.Name = "_FilterEditBox";
			_FilterEditBox.TextChanged += FilterEditBox_TextChanged;

			// _Char2GroupBox
			resources.ApplyResources(_Char2GroupBox, "_Char2GroupBox");
			_Char2GroupBox.Controls.Add(_Char2EditBox);
			_Char2GroupBox.Controls.Add(_Char2RelativeCheckBox);
			_Char2GroupBox.Controls.Add(_Char2FactorNumericEditBox);
			_Char2GroupBox.Controls.Add(_Char2Label);
			_Char2GroupBox.Controls.Add(_Char2FactorLabel);
			_Char2GroupBox.Name = "_Char2GroupBox";
			_Char2GroupBox.TabStop = false;

			// _Char2EditBox
			resources.ApplyResources(_Char2EditBox, "_Char2EditBox");
			_Char2EditBox.DropDownStyle = ComboBoxStyle.DropDown;
			_Char2EditBox.Name = "_Char2EditBox";
			_Char2EditBox.DropDownWidth = 1;
			_Char2EditBox.DropDownHeight = 1;
			_Char2EditBox.TextChanged += CharEditBox_TextChanged;
			_Char2EditBox.Click += EditBox_ButtonClick;

			// _Char2RelativeCheckBox
			resources.ApplyResources(_Char2RelativeCheckBox, "_Char2RelativeCheckBox");
			_Char2RelativeCheckBox.Checked = true;
			_Char2RelativeCheckBox.CheckState = CheckState.Checked;
			_Char2RelativeCheckBox.Name = "_Char2RelativeCheckBox";
			_Char2RelativeCheckBox.UseVisualStyleBackColor = true;
			_Char2RelativeCheckBox.CheckedChanged += FormulaChanged;

			// _Char2FactorNumericEditBox
			resources.ApplyResources(_Char2FactorNumericEditBox, "_Char2FactorNumericEditBox");
			_Char2FactorNumericEditBox.Name = "_Char2FactorNumericEditBox";
			_Char2FactorNumericEditBox.TextAlign = HorizontalAlignment.Left;
			_Char2FactorNumericEditBox.Value = 1.0;
			_Char2FactorNumericEditBox.DecimalDigits = 2;
			_Char2FactorNumericEditBox.ValueChanged += FormulaChanged;

			// _Char2Label
			_Char2Label.AllowDrop = true;
			resources.ApplyResources(_Char2Label, "_Char2Label");
			_Char2Label.Name = "_Char2Label";

			// _Char2FactorLabel
			resources.ApplyResources(_Char2FactorLabel, "_Char2FactorLabel");
			_Char2FactorLabel.Name = "_Char2FactorLabel";

			// _Char1GroupBox
			_Char1GroupBox.Controls.Add(_Char1EditBox);
			_Char1GroupBox.Controls.Add(_Char1RelativeCheckBox);
			_Char1GroupBox.Controls.Add(_Char1FactorNumericEditBox);
			_Char1GroupBox.Controls.Add(_Char1Label);
			_Char1GroupBox.Controls.Add(_Char1FactorLabel);
			resources.ApplyResources(_Char1GroupBox, "_Char1GroupBox");
			_Char1GroupBox.Name = "_Char1GroupBox";
			_Char1GroupBox.TabStop = false;

			// _Char1EditBox
			resources.ApplyResources(_Char1EditBox, "_Char1EditBox");
			_Char1EditBox.DropDownStyle = ComboBoxStyle.DropDown;
			_Char1EditBox.Name = "_Char1EditBox";
			_Char1EditBox.DropDownWidth = 1;
			_Char1EditBox.DropDownHeight = 1;
			_Char1EditBox.TextChanged += CharEditBox_TextChanged;
			_Char1EditBox.Click += EditBox_ButtonClick;

			// _Char1RelativeCheckBox
			resources.ApplyResources(_Char1RelativeCheckBox, "_Char1RelativeCheckBox");
			_Char1RelativeCheckBox.Checked = true;
			_Char1RelativeCheckBox.CheckState = CheckState.Checked;
			_Char1RelativeCheckBox.Name = "_Char1RelativeCheckBox";
			_Char1RelativeCheckBox.UseVisualStyleBackColor = true;
			_Char1RelativeCheckBox.CheckedChanged += FormulaChanged;

			// _Char1FactorNumericEditBox
			resources.ApplyResources(_Char1FactorNumericEditBox, "_Char1FactorNumericEditBox");
			_Char1FactorNumericEditBox.Name = "_Char1FactorNumericEditBox";
			_Char1FactorNumericEditBox.TextAlign = HorizontalAlignment.Left;
			_Char1FactorNumericEditBox.Value = 1.0;
			_Char1FactorNumericEditBox.DecimalDigits = 2;
			_Char1FactorNumericEditBox.ValueChanged += FormulaChanged;

			// _Char1Label
			_Char1Label.AllowDrop = true;
			resources.ApplyResources(_Char1Label, "_Char1Label");
			_Char1Label.Name = "_Char1Label";

			// _Char1FactorLabel
			resources.ApplyResources(_Char1FactorLabel, "_Char1FactorLabel");
			_Char1FactorLabel.Name = "_Char1FactorLabel";

			// _OkButton
			resources.ApplyResources(_OkButton, "_OkButton");
			_OkButton.DialogResult = DialogResult.OK;
			_OkButton.Name = "_OkButton";
			_OkButton.Click += OkButton_Click;

			// _CancelButton
			resources.ApplyResources(_CancelButton, "_CancelButton");
			_CancelButton.DialogResult = DialogResult.Cancel;
			_CancelButton.Name = "_CancelButton";
			_CancelButton.Click += CancelButton_Click;

			// _UiGroupBox
			resources.ApplyResources(_UiGroupBox, "_UiGroupBox");
			_UiGroupBox.Name = "_UiGroupBox";

			// label1
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			// label2
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			// _GivenFormulaTextBox
			resources.ApplyResources(_GivenFormulaTextBox, "_GivenFormulaTextBox");
			_GivenFormulaTextBox.Name = "_GivenFormulaTextBox";
			_GivenFormulaTextBox.ReadOnly = true;

			// _NewFormulaTextBox
			resources.ApplyResources(_NewFormulaTextBox, "_NewFormulaTextBox");
			_NewFormulaTextBox.Name = "_NewFormulaTextBox";
			_NewFormulaTextBox.TextChanged += NewFormulaTextBox_TextChanged;
			_NewFormulaTextBox.LostFocus += NewFormulaTextBox_LostFocus;

			// _ClearButton
			resources.ApplyResources(_ClearButton, "_ClearButton");
			_ClearButton.Name = "_ClearButton";
			_ClearButton.Click += ClearButton_Click;

			// _ElementHost
			resources.ApplyResources(_ElementHost, "_ElementHost");
			_ElementHost.Name = "_ElementHost";
			_ElementHost.Child = null;

			// _EditNamePanel
			_EditNamePanel.Controls.Add(label4);
			_EditNamePanel.Controls.Add(_ParentPathEditBox);
			_EditNamePanel.Controls.Add(uiGroupBox1);
			_EditNamePanel.Controls.Add(_NameTextBox);
			_EditNamePanel.Controls.Add(_PointNameLabel);
			resources.ApplyResources(_EditNamePanel, "_EditNamePanel");
			_EditNamePanel.Name = "_EditNamePanel";

			// label4
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";

			// _ParentPathEditBox
			resources.ApplyResources(_ParentPathEditBox, "_ParentPathEditBox");
			_ParentPathEditBox.DropDownStyle = ComboBoxStyle.DropDown;
			_ParentPathEditBox.Name = "_ParentPathEditBox";
			_ParentPathEditBox.DropDownHeight = 1;
			_ParentPathEditBox.DropDownWidth = 1;
			_ParentPathEditBox.TextChanged += FormulaChanged;
			_ParentPathEditBox.Click += EditBox_ButtonClick;

			// uiGroupBox1
			resources.ApplyResources(uiGroupBox1, "uiGroupBox1");
			uiGroupBox1.Name = "uiGroupBox1";

			// _NameTextBox
			resources.ApplyResources(_NameTextBox, "_NameTextBox");
			_NameTextBox.Name = "_NameTextBox";
			_NameTextBox.TextChanged += NameTextBox_TextChanged;

			// _PointNameLabel
			resources.ApplyResources(_PointNameLabel, "_PointNameLabel");
			_PointNameLabel.Name = "_PointNameLabel";

			// _BottomPanel
			_BottomPanel.Controls.Add(_UiGroupBox);
			_BottomPanel.Controls.Add(_ClearButton);
			_BottomPanel.Controls.Add(_CancelButton);
			_BottomPanel.Controls.Add(_OkButton);
			resources.ApplyResources(_BottomPanel, "_BottomPanel");
			_BottomPanel.Name = "_BottomPanel";

			// _NewFormulaPanel
			_NewFormulaPanel.Controls.Add(label2);
			_NewFormulaPanel.Controls.Add(_NewFormulaTextBox);
			resources.ApplyResources(_NewFormulaPanel, "_NewFormulaPanel");
			_NewFormulaPanel.Name = "_NewFormulaPanel";

			// _GivenFormulaPanel
			_GivenFormulaPanel.Controls.Add(label1);
			_GivenFormulaPanel.Controls.Add(_GivenFormulaTextBox);
			resources.ApplyResources(_GivenFormulaPanel, "_GivenFormulaPanel");
			_GivenFormulaPanel.Name = "_GivenFormulaPanel";

			// _FormulaParseTimer
			_FormulaParseTimer.Interval = 1000;
			_FormulaParseTimer.Tick += FormulaParseTimer_Tick;

			// _ErrorProvider
			_ErrorProvider.ContainerControl = this;
			resources.ApplyResources(_ErrorProvider, "_ErrorProvider");

			// CalculatedCharacteristicEditorDialog
			resources.ApplyResources(this, "$this");
			CancelButton = _CancelButton;
			Controls.Add(_EditFormulaPanel);
			Controls.Add(_GivenFormulaPanel);
			Controls.Add(_NewFormulaPanel);
			Controls.Add(_BottomPanel);
			Controls.Add(_EditNamePanel);
			Controls.Add(_ElementHost);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CalculatedCharacteristicEditorDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			_EditFormulaPanel.ResumeLayout(false);
			_EditFormulaPanel.PerformLayout();
			_Char2GroupBox.ResumeLayout(false);
			_Char2GroupBox.PerformLayout();
			_Char1GroupBox.ResumeLayout(false);
			_Char1GroupBox.PerformLayout();
			_EditNamePanel.ResumeLayout(false);
			_EditNamePanel.PerformLayout();
			_BottomPanel.ResumeLayout(false);
			_NewFormulaPanel.ResumeLayout(false);
			_NewFormulaPanel.PerformLayout();
			_GivenFormulaPanel.ResumeLayout(false);
			_GivenFormulaPanel.PerformLayout();
			ResumeLayout(false);
		}

		#endregion
	}
}
