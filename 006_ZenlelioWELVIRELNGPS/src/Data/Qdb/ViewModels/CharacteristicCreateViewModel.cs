using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// Viewmodel used for creating new characteristics.
	/// </summary>
	public class CharacteristicCreateViewModel : NameEditingViewModel
	{
		/// <summary>
		/// Constructs a new instance of <see cref="CharacteristicCreateViewModel"/>
		/// </summary>
		/// <param name="existingCharacteristics">List of all existing characteristics to prevent duplicate naming.</param>
		public CharacteristicCreateViewModel(IEnumerable<String> existingCharacteristics) 
			: base(existingCharacteristics, ResourceHelper.Get<CharacteristicCreateViewModel>("NewCharacteristic"), checkRegex: null)
		{
			// These texts are set after the base constructor has run, so anything the base does
			// during construction cannot use them. The default name comes from the same resource
			// class under "NewCharacteristic", and checkRegex is null.
			InvalidString = ResourceHelper.Get<CharacteristicCreateViewModel>("InvalidCharacteristicName");
			ExistingString = ResourceHelper.Get<CharacteristicCreateViewModel>("ExistingCharacteristicName");
		}
	}
}
