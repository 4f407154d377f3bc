/*
 * Defines an external system variable whose description, sample values and sample availability can
 * be supplied as delegates, and which records what measurement data and raw-data options it needs.
 * Each delegate is optional; when one is missing, throws or returns nothing usable, the base class
 * behaviour is used instead. The three constructors chain into the first, which stores the
 * delegates, and the named-argument form also sets the category group.
 */
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;

using System;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class DataProviderSystemVar : ExternalSystemVar, IRawDataAssetConsumer<RawDataItem>, IMeasurementDataConsumerSystemVar
	{
		private readonly Func<SystemVar, object[], string> _CreateDescription;
		private readonly Func<SystemVar, Element.Element, int, SystemVarSampleValue[]> _CreateSampleValues;
		private readonly Func<SystemVar, Element.Element, bool> _CanCreateSampleValues;

		public DataProviderSystemVar(string name, SystemVarCategory category, string title, SystemVarMeasurementDataType requestMeasurementDataType, RawDataOptions rawDataOptions = null, Func<SystemVar, object[], string> createDescription = null, Func<SystemVar, Element.Element, int, SystemVarSampleValue[]> createSampleValues = null, Func<SystemVar, Element.Element, bool> canCreateSampleValues = null)
			: base(name, category, title)
		{
			RequestMeasurementDataType = requestMeasurementDataType;
			RawDataOptions = rawDataOptions;
			_CreateSampleValues = createSampleValues;
			_CanCreateSampleValues = canCreateSampleValues;
			_CreateDescription = createDescription;
		}

		/// <summary>
		/// A variable that needs no measurement data.
		/// </summary>
		public DataProviderSystemVar(string name, SystemVarCategory category, string title)
			: this(name, category, title, SystemVarMeasurementDataType.None)
		{
		}

		/// <summary>
		/// The form that callers use with named arguments; a given priority becomes the variable's category group.
		/// </summary>
		public DataProviderSystemVar(string name, SystemVarCategory category, string description, SystemVarMeasurementDataType measurementDataType, Func<SystemVar, object[], string> descriptionFunction, Func<SystemVar, Element.Element, int, SystemVarSampleValue[]> samplesFunction, Func<SystemVar, Element.Element, bool> testerFunction, SystemVarOrderAttribute priority, RawDataOptions rawDataOptions = null)
			: this(name, category, description, measurementDataType, rawDataOptions, descriptionFunction, samplesFunction, testerFunction)
		{
			// The description argument was passed on as the title; a null priority leaves
			// CategoryGroup unchanged.
			if (priority != null)
				CategoryGroup = priority;
		}

		public SystemVarMeasurementDataType RequestMeasurementDataType { get; }
		public RawDataOptions RawDataOptions { get; }

		public override string GetDescriptionText(object[] arguments)
		{
			var descriptionText = "";
			try
			{
				// Any exception from the description delegate is swallowed, leaving the empty text
				// that sends the call on to the base description.
				if (_CreateDescription != null)
					descriptionText = _CreateDescription(this, arguments);
			}
			catch
			{
			}

			// A null or empty delegate result also falls back, so the delegate cannot force a
			// blank description.
			if (!string.IsNullOrEmpty(descriptionText))
				return descriptionText;

			return base.GetDescriptionText(arguments);
		}

		public override bool HasSampleSystemVariables(object userData)
		{
			// The cast throws InvalidCastException if userData is not a PiWebSystemVarUserData.
			var context = (PiWebSystemVarUserData)userData;
			if (_CreateSampleValues != null)
				return _CanCreateSampleValues?.Invoke(this, context.Element) ?? true;
			return false;
		}

		public override SystemVarSampleValue[] CreateSampleSystemVariables(object context, int parameterIndex = -1)
		{
			var userData = (PiWebSystemVarUserData)context;
			SystemVarSampleValue[] value = null;
			try
			{
				if (_CreateSampleValues != null)
					value = _CreateSampleValues(this, userData.Element, parameterIndex);
			}
			catch
			{
			}

			// A null result, or one lost to a thrown exception, falls back to the base samples,
			// passing parameterIndex through unchanged.
			return value ?? base.CreateSampleSystemVariables(context, parameterIndex);
		}

		public RawDataAssetConsumerOptions<RawDataItem> GetOptions()
		{
			// Exposes the stored raw-data options as the consumer options; this is null when the
			// constructor received none.
			return RawDataOptions;
		}
	}
}
