/*
 * View model for editing one property value as text. It compares the edit against the last written
 * value to enable the write command. Writing goes through the injected function, shows a busy
 * state for at least two seconds and then briefly flags success. On failure it restores the
 * original value and shows the error message for five seconds.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
	using Property = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Property;

	public class PropertyEditorViewModel : ViewModelBase
	{
		private string _Value;
		/// <summary>
		/// Holds the last written value; ValueChanged compares the edit against it.
		/// </summary>
		private string _OriginalValue;
		private readonly string _Name;
		private readonly string _Description;
		private string _ErrorTooltip;
		private readonly Func<Property, Task> _WriteChangedPropertyFunc;
		private bool _IsWritingChanges;
		private bool _IsShowingSuccess;
		private bool _IsShowingError;

		public PropertyEditorViewModel(Property property, Func<Property, Task> writeChangedPropertyFunc)
		{
			_Value = _OriginalValue = Convert.ToString(property.Value);
			_Name = property.Name;
			_Description = property.Description;
			this._WriteChangedPropertyFunc = writeChangedPropertyFunc;
		}

		/// <summary>
		/// The command can run only while the edited text differs from the original.
		/// </summary>
		public ICommand WriteChangedPropertyCommand => new RelayCommand(ExecuteWriteChangedPropertyCommand, () => ValueChanged);

		public bool ValueChanged => !string.Equals(_Value, _OriginalValue);

		public string Description
		{
			get
			{
				if (!string.IsNullOrEmpty(_Description))
				{
					return _Description;
				}
				return _Name;
			}
		}

		public string Value
		{
			get { return _Value; }
			set
			{
				// Set returns true only for a real change, and only then is ValueChanged
				// re-announced.
				if (Set(ref _Value, value))
				{
					RaisePropertyChanged(() => ValueChanged);
				}
			}
		}

		public bool IsWritingChanges
		{
			get { return _IsWritingChanges; }
			set { Set(ref _IsWritingChanges, value); }
		}

		public bool IsShowingSuccess
		{
			get { return _IsShowingSuccess; }
			set { Set(ref _IsShowingSuccess, value); }
		}

		public bool IsShowingError
		{
			get { return _IsShowingError; }
			set { Set(ref _IsShowingError, value); }
		}

		public string ErrorTooltip
		{
			get { return _ErrorTooltip; }
			set { Set(ref _ErrorTooltip, value); }
		}

		/// <summary>
		/// Exceptions from the write are caught here, because an async void method cannot pass them
		/// to a caller.
		/// </summary>
		private async void ExecuteWriteChangedPropertyCommand()
		{
			string oldValue = _OriginalValue;
			try
			{
				ErrorTooltip = "";
				IsWritingChanges = true;
				// The original is advanced before writing, so ValueChanged turns false and the
				// command is disabled during the write.
				_OriginalValue = _Value;
				RaisePropertyChanged(() => ValueChanged);

				DateTime waitStarted = DateTime.Now;

				await _WriteChangedPropertyFunc(Property.Create(_Name, _Value, _Description)) ;

				double taskRequiredSeconds = (DateTime.Now - waitStarted).TotalSeconds;
				// Pads short writes so the busy state lasts two seconds; a write taking 0.5 s adds
				// a 1500 ms delay.
				if (taskRequiredSeconds < 2)
				{
					await Task.Delay(2000 - ((int)(taskRequiredSeconds * 1000)));
				}

				IsShowingSuccess = true;
				await Task.Delay(2000);
				IsShowingSuccess = false;
			}
			catch (Exception e)
			{
				ErrorTooltip = e.Message;
				// Restoring the old original makes ValueChanged true again, so the user can retry.
				_OriginalValue = oldValue;
			}

			IsWritingChanges = false;
			RaisePropertyChanged(() => ValueChanged);
			// The error flag is shown only when an exception left a message, and it clears after
			// five seconds.
			if (!string.IsNullOrEmpty(ErrorTooltip))
			{
				IsShowingError = true;
				await Task.Delay(5000);
				IsShowingError = false;
			}
		}
	}
}
