/*
 * Edits a number format string for one or more selected objects through a text box and a list of
 * proposals. The outer view model checks whether the connector's values agree and whether the text
 * is editable, and it writes typed text back to Model.Value. The nested proposals list offers a
 * custom entry and the fixed format codes. When FloatLabelDataFormatter instances are wrapped, it
 * also offers a settings entry that sets their UseSettings flag. _UseSettings must be known before
 * the proposals are built, and both refresh paths work out the mixed state with the same rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using MvvmCommandWpf = GalaSoft.MvvmLight.CommandWpf;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class NumberFormatPropertyViewModel : PropertyViewModelBase<string>, ITextWithProposalsViewModel
	{
		private readonly NumberFormatProposals _Proposals;
		private static readonly string[] PredefinedNumberFormats = { "G", "E", "N", "P", "SG" };

		/// <summary>
		/// Null means the wrapped formatters disagree on UseSettings. When no formatter is wrapped
		/// it keeps its last value.
		/// </summary>
		private bool? _UseSettings;

		public NumberFormatPropertyViewModel( IPropertyConnector<string> model, IPropertyMetadata metadata = null ) : base( model, metadata )
		{
			// Must run before NumberFormatProposals is created, because its constructor and
			// IsInitiallyInCustomMode read _UseSettings.
			UpdateUseSettings();

			_Proposals = new NumberFormatProposals( this );

			Refresh();
		}

		private IEnumerable<FloatLabelDataFormatter> Formatters
		{
			get { return Model.GetWrappedObjects( 1 ).OfType<FloatLabelDataFormatter>(); }
		}

		private bool IsUseSettingsAvailable
		{
			get { return Formatters.Any(); }
		}

		protected override void RefreshRequested()
		{
			UpdateUseSettings();

			string text;
			// Values count as mixed when the format strings differ, or when formatters exist but
			// disagree on UseSettings. For example, two labels both set to "N", where only one
			// uses settings, are shown as mixed.
			HasDifferentValues = !Model.Values.HasOneDistinctValue( out text ) || ( IsUseSettingsAvailable && !_UseSettings.HasValue );

			// Text is filled and editable only in custom mode. A predefined or settings choice is
			// shown by the proposals list alone, and Text keeps its earlier content.
			if ( HasDifferentValues )
			{
				IsEditable = false;
			}
			else if ( _Proposals.IsCustomMode )
			{
				IsEditable = true;
				Text = text;
			}
			else
			{
				IsEditable = false;
			}

			UpdateHelp();
		}

		protected override void CommandsRequested( IList<CommandInfo> commands )
		{
			commands.Add( new CommandInfo( CommandInfo.Rules.Copy, CanCopy ) );
			commands.Add( new CommandInfo( CommandInfo.Rules.Paste, CanPaste ) );
		}

		private bool CanCopy( bool performExecute )
		{
			// With performExecute false this only reports availability. Copy is allowed only when
			// all selected values agree, so Model.Value is a single value.
			bool result = !HasDifferentValues;

			if ( result && performExecute )
			{
				SerializableClipboardHelper.Store( Model.Value );
			}

			return result;
		}

		private bool CanPaste( bool performExecute )
		{
			bool result = SerializableClipboardHelper.HasDataForFormats( SerializableClipboardHelper.Formats.Text );

			if ( result && performExecute )
			{
				// Going through the Text setter also pushes the pasted text into Model.Value.
				Text = SerializableClipboardHelper.GetText();
			}

			return result;
		}

		private void UpdateUseSettings()
		{
			if ( IsUseSettingsAvailable )
			{
				bool useSettings;

				// Reduces the UseSettings flags of all formatters to one bool, or to null when
				// they differ.
				if ( Formatters.Select( formatter => formatter.UseSettings ).HasOneDistinctValue( out useSettings ) )
				{
					_UseSettings = useSettings;
				}
				else
				{
					_UseSettings = null;
				}
			}
		}

		private void UpdateHelp()
		{
			// Settings help takes priority over custom help. Predefined codes and mixed values
			// show no help.
			if ( HasDifferentValues )
			{
				EditorInfo = null;
			}
			else if ( _UseSettings == true )
			{
				EditorInfo = EditorInfo.Help( ResourceHelper.Get<NumberFormatPropertyViewModel>( "InfoTitleDecimalPlaces" ), ResourceHelper.Get<NumberFormatPropertyViewModel>( "InfoTextDecimalPlaces" ) );
			}
			else if ( !PredefinedNumberFormats.Contains( Model.Value ) )
			{
				EditorInfo = EditorInfo.Help( ResourceHelper.Get<NumberFormatPropertyViewModel>( "InfoTitleCustom" ), ResourceHelper.Get<NumberFormatPropertyViewModel>( "InfoTextCustom" ), new MvvmCommandWpf.RelayCommand( ExecuteHelpCommand ) );
			}
			else
			{
				EditorInfo = null;
			}
		}

		private static void ExecuteHelpCommand()
		{
			// Passes a localized resource string to Process.Start.
			Process.Start( ResourceHelper.Get<NumberFormatPropertyViewModel>( "LinkAddress" ) );
		}

		#region ITextWithProposalsViewModel Implementation

		public string Text
		{
			get { return _Text; }
			set
			{
				// The model is written only when Update reports a change, so setting the same text
				// again does not write to the model.
				if ( Update( ref _Text, value ) )
				{
					Model.Value = _Text;
				}
			}
		}
		private string _Text;

		public bool IsEditable
		{
			get { return _IsEditable; }
			private set { Set( ref _IsEditable, value ); }
		}
		private bool _IsEditable;

		public IEnumViewModel Proposals
		{
			get { return _Proposals; }
		}

		#endregion

		/// <summary>
		/// Proposal list whose selection drives the mode. The custom item comes first, then one
		/// item per predefined code, then the settings item if formatters are available.
		/// </summary>
		private class NumberFormatProposals : EnumViewModelBase<string>
		{
			private readonly NumberFormatPropertyViewModel _Parent;
			private readonly IEnumItemViewModel _CustomModeItem;
			private readonly IEnumItemViewModel _SettingsModeItem;
			private bool _IsCustomMode;

			public NumberFormatProposals( NumberFormatPropertyViewModel parent ) : base( parent.Model )
			{
				_Parent = parent;
				// Computed before the items exist, because each item's initial selected flag
				// depends on it.
				_IsCustomMode = IsInitiallyInCustomMode();

				string value;
				HasDifferentValues = !_Parent.Model.Values.HasOneDistinctValue( out value ) || ( _Parent.IsUseSettingsAvailable && !_Parent._UseSettings.HasValue );

				var items = new List<IEnumItemViewModel>( PredefinedNumberFormats.Length + 1 );

				_CustomModeItem = new EnumItemViewModel( "0.00", ResourceHelper.Get<NumberFormatPropertyViewModel>( "Custom" ), !HasDifferentValues && IsCustomMode );
				items.Add( _CustomModeItem );

				foreach ( var numberFormat in PredefinedNumberFormats )
				{
					bool isSelected = !HasDifferentValues && !_IsCustomMode && numberFormat == value;
					items.Add( new EnumItemViewModel( numberFormat, ResourceHelper.Get<NumberFormatPropertyViewModel>( numberFormat ), isSelected ) );
				}

				if ( _Parent.IsUseSettingsAvailable )
				{
					bool isAllUseSettings = !HasDifferentValues && !_IsCustomMode && _Parent._UseSettings == true;
					// The settings item's value is an empty string. OnSelectedItemChanged
					// recognizes it by reference, not by value.
					_SettingsModeItem = new EnumItemViewModel( "", ResourceHelper.Get<NumberFormatPropertyViewModel>( "Settings" ), isAllUseSettings );
					items.Add( _SettingsModeItem );
				}

				Items = items;
			}

			public bool IsCustomMode
			{
				get { return _IsCustomMode; }
				private set
				{
					// Focus is requested only when switching into custom mode. The request is sent
					// through the parent's Messenger 100 ms later, on the dispatcher thread.
					if ( Set( ref _IsCustomMode, value ) && _IsCustomMode )
					{
						Observable.Timer( TimeSpan.FromMilliseconds( 100 ) )
								  .ObserveOnDispatcher()
								  .Subscribe( l => _Parent.Messenger.Send( new RequestFocusMessage() ) );
					}
				}
			}

			private bool IsInitiallyInCustomMode()
			{
				// Trace without settings: values "N" and "0.##" give false, then true, so the
				// result is true. All predefined values give false. No values at all falls through
				// to true.
				bool? customMode = null;

				foreach ( var customFormat in ModelT.Values )
				{
					// When formatters exist and all use settings, no value counts as custom.
					var isCustom = ( !_Parent.IsUseSettingsAvailable || _Parent._UseSettings != true ) && !PredefinedNumberFormats.Contains( customFormat );

					if ( customMode == null )
					{
						customMode = isCustom;
						continue;
					}

					if ( customMode != isCustom )
						return true;
				}

				return customMode ?? true;
			}

			protected override void RefreshRequested()
			{
				object selectedValue;
				HasDifferentValues = !_Parent.Model.Values.HasOneDistinctValue( out selectedValue ) || ( _Parent.IsUseSettingsAvailable && !_Parent._UseSettings.HasValue );

				if ( HasDifferentValues )
				{
					SelectedItem = null;
				}
				else if ( _IsCustomMode )
				{
					SelectedItem = _CustomModeItem;
				}
				else if ( _Parent.IsUseSettingsAvailable && _Parent._UseSettings == true )
				{
					SelectedItem = _SettingsModeItem;
				}
				else
				{
					// Finds the predefined item whose value equals the model value. If none
					// matches, the selection is null.
					SelectedItem = Items.FirstOrDefault( item => item.Model.Equals( selectedValue ) );
				}
			}

			protected override void OnSelectedItemChanged( IEnumItemViewModel selectedItem )
			{
				// Skipped during refresh, so a selection made by code neither changes the mode nor
				// overwrites the formatters.
				if ( !IsRefreshing )
				{
					IsCustomMode = _CustomModeItem == selectedItem;

					if ( _Parent.IsUseSettingsAvailable )
					{
						var isAllUseSettings = selectedItem == _SettingsModeItem;

						foreach ( var formatter in _Parent.Formatters )
						{
							// Formatters get UseSettings true only when the settings item was
							// picked. Any other choice, including custom, clears it.
							formatter.UseSettings = isAllUseSettings;
						}
					}

					// Base handling runs only after the mode and formatter flags have been
					// updated.
					base.OnSelectedItemChanged( selectedItem );
				}
			}
		}
	}
}
