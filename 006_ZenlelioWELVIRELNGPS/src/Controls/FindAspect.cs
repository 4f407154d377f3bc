/*
 * The ways a search can look through report content. LocalizableEnumConverter shows them as
 * localized text, and All is zero.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Controls {
	[TypeConverter(typeof(LocalizableEnumConverter))]
	public enum FindAspect {
		All,
		PageName,
		TextField,
		DisplayText,
		GroupNameAndCategory,
		DataBinding,
		CadModel,
		BrokenDataBinding
	}
}
