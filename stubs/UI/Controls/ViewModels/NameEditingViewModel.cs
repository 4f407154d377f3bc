// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels.NameEditingViewModel: a dialog that
// asks for a name, which must not be empty, must match an optional pattern and must not exist yet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels
{
	public class NameEditingViewModel : ViewModelBase
	{
		#region members

		private readonly string[] _ExistingNames;
		private readonly Regex _CheckRegex;
		private readonly StringComparison _Comparison;
		private string _Name;

		#endregion

		#region constructors

		/// <param name="existingNames">Names the new name must differ from.</param>
		/// <param name="name">The name the dialog starts with.</param>
		/// <param name="checkRegex">A pattern the name must match; null allows any name.</param>
		/// <param name="ignoreCase">True when names that differ only in case count as the same.</param>
		public NameEditingViewModel(IEnumerable<string> existingNames, string name, string checkRegex = null, bool ignoreCase = false)
		{
			_ExistingNames = existingNames?.ToArray() ?? new string[0];
			_CheckRegex = checkRegex == null ? null : new Regex(checkRegex);
			_Comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
			_Name = name;

			OkCommand = new Command(() => MessengerInstance.Send(new CloseViewMessage(true)), () => IsValid);
			CancelCommand = new Command(() => MessengerInstance.Send(new CloseViewMessage(false)));
		}

		#endregion

		#region properties

		public string Name
		{
			get => _Name;
			set
			{
				if (!Set(ref _Name, value))
					return;

				RaisePropertyChanged(nameof(IsValid));
				RaisePropertyChanged(nameof(Error));
				OkCommand.Refresh();
			}
		}

		/// <summary>The text shown when the name is empty or does not match the pattern.</summary>
		public string InvalidString { get; set; }

		/// <summary>The text shown when the name exists already.</summary>
		public string ExistingString { get; set; }

		public bool IsValid => Error == null;

		/// <summary>Why the name cannot be taken, or null when it can.</summary>
		public string Error
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_Name) || (_CheckRegex != null && !_CheckRegex.IsMatch(_Name)))
					return InvalidString ?? string.Empty;

				if (_ExistingNames.Any(n => string.Equals(n, _Name, _Comparison)))
					return ExistingString ?? string.Empty;

				return null;
			}
		}

		public ICommand OkCommand { get; }

		public ICommand CancelCommand { get; }

		#endregion
	}
}
