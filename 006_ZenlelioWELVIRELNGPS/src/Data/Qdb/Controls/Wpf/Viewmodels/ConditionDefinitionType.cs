/*
 * A search condition is defined either on an attribute or on a field.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public enum ConditionDefinitionType {
		Attribute,
		Field
	}
}
