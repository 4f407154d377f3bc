/*
 * A formplot system variable that takes its description text and sample values from optional
 * delegates given to the constructor. It falls back to the base ExternalSystemVar behavior when a
 * delegate is missing, throws, or returns nothing usable. It also hands out the raw data consumer
 * options it was built with and always requests measurement values.
 */
using System;
using NGPS_DS = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;

using NGPS = Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public class FormplotSystemVar
		: NGPS_DS.ExternalSystemVar, IRawDataAssetConsumer<FormplotItem>, IMeasurementDataConsumerSystemVar
	{
		public FormplotSystemVar(
			string name,
			NGPS_DS.SystemVarCategory category,
			string title,
			RawDataAssetConsumerOptions<FormplotItem> rawDataOptions = null,
			Func<NGPS_DS.SystemVar, object[], string> createDescription = null,
			Func<NGPS_DS.SystemVar, NGPS.Element.Element, int, NGPS_DS.SystemVarSampleValue[]> createSampleValues = null,
			Func<NGPS_DS.SystemVar, NGPS.Element.Element, bool> canCreateSampleValues = null)
			: base(name, category, title)
		{
			// May be null; GetOptions returns it unchanged.
			this.RawDataOptions = rawDataOptions;

			this._CreateSampleValues = createSampleValues;
			this._CanCreateSampleValues = canCreateSampleValues;
			this._CreateDescription = createDescription;
		}

		private RawDataAssetConsumerOptions<FormplotItem> RawDataOptions { get; }

		public override string GetDescriptionText(object[] arguments)
		{
			string description = "";
			// Any exception from the description delegate is swallowed, and the description stays
			// empty.
			try
			{
				if (null != this._CreateDescription)
				{
					description = this._CreateDescription(this, arguments);
				}
			}
			catch {}

			// A null or empty result falls back to the base text.
			if (!string.IsNullOrEmpty(description)) return description;
			return base.GetDescriptionText(arguments);
		}

		public override bool HasSampleSystemVariables(object userData)
		{
			// A hard cast, so a context of another type throws. Without a sample delegate the
			// result is false; with one, the optional predicate decides, and no predicate means
			// true.
			var context = (PiWebSystemVarUserData)userData;
			if (this._CreateSampleValues != null)
				return this._CanCreateSampleValues?.Invoke(this, context.Element) ?? true;
			return false;
		}

		public override NGPS_DS.SystemVarSampleValue[] CreateSampleSystemVariables(object context, int parameterIndex = -1)
		{
			var contextData = (PiWebSystemVarUserData)context;
			NGPS_DS.SystemVarSampleValue[] sampleValues = null;
			// Only the delegate call is guarded, and the cast above still throws on a wrong
			// context type.
			try
			{
				if (null != this._CreateSampleValues)
					sampleValues = this._CreateSampleValues(this, contextData.Element, parameterIndex);
			}
			catch { }

			// A null result or a swallowed exception falls back to the base samples.
			return sampleValues ?? base.CreateSampleSystemVariables(context, parameterIndex);
		}

		public RawDataAssetConsumerOptions<FormplotItem> GetOptions() => this.RawDataOptions;

		public SystemVarMeasurementDataType RequestMeasurementDataType => SystemVarMeasurementDataType.MeasurementValues;

		private readonly Func<NGPS_DS.SystemVar, object[], string> _CreateDescription;
		private readonly Func<NGPS_DS.SystemVar, NGPS.Element.Element, int, NGPS_DS.SystemVarSampleValue[]> _CreateSampleValues;
		private readonly Func<NGPS_DS.SystemVar, NGPS.Element.Element, bool> _CanCreateSampleValues;
	}
}
