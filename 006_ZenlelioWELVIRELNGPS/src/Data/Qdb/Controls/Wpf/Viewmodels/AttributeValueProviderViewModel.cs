/*
 * Enumerations for the attribute view models: which entity a property grid edits, and which
 * subtitle an editor shows.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public enum AttributePropertyGridEntity {
		Attribute,
		Group,
		Category
	}

	public enum AttributeValueProviderEditorSubtitle {
		LastAccess,
		Path
	}
}
