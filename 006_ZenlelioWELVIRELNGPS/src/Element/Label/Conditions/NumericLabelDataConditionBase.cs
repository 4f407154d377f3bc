/*
 * Base class for label conditions that test numeric values. Arguments are stored as strings
 * through the base class's argument accessors, both start as "0.0", and they are read as doubles
 * by an invariant-culture parse that falls back to 0.0. The constructor reports one or two Double
 * argument types to match the argument count. EvaluateDouble lets subclasses evaluate an
 * expression against an element through the current thread's system expression engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions
{
	public abstract class NumericLabelDataConditionBase : LabelDataCondition
	{
		private readonly LabelDataConditionArgumentCount _ArgumentCount;
	
		public override IEnumerable<SystemVarDataType> ArgumentTypes { get; } = new SystemVarDataType[0];
	
	
		protected NumericLabelDataConditionBase(LabelDataConditionCategory category, LabelDataConditionArgumentCount argumentCount)
			: base(category)
		{
			this._ArgumentCount = argumentCount;
			// Any count other than one or two leaves ArgumentTypes as the empty array from its
			// initializer.
			switch (_ArgumentCount)
			{
				case LabelDataConditionArgumentCount.OneArgument:
					ArgumentTypes = new[] { SystemVarDataType.Double };
				break;
				case LabelDataConditionArgumentCount.TwoArguments:
					ArgumentTypes = new[] { SystemVarDataType.Double, SystemVarDataType.Double };
				break;
			}
			// Both arguments are set even when only one is used, so the second getter never reads
			// an unset value.
			this.SetFirstArgument("0.0");
			this.SetSecondArgument("0.0");
		}
		
		public double DoubleArgument1 
		{ 
			get { return GetDouble(StringArgument1); }
		}
		
		public double DoubleArgument2 
		{ 
			get { return GetDouble(StringArgument2); }
		}
		
		public string StringArgument1 
		{ 
			get { return this.GetFirstArgument<string>(); } 
		}
		
		public string StringArgument2 
		{ 
			get { return this.GetSecondArgument<string>(); } 
		}
		
	    public override LabelDataConditionArgumentCount ArgumentCount
	    {
	        get { return _ArgumentCount; }
	    }
		
	    public override SystemVarDataType SupportedType
	    {
	        get { return SystemVarDataType.Double; }
	    }
		
		
		// helper
		private static double GetDouble(string value) 
		{
			double result;
			// NumberStyles.Float allows a sign, a decimal point and an exponent, but not thousands
			// separators. With the invariant culture, "1.5" gives 1.5 and "1e3" gives 1000, while
			// "1,5" or null fails and gives 0.0.
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result; 
			return 0.0;
		}


	    protected double? EvaluateDouble(Element element, string expression)
	    {
	        double? result;
	        try
	        {
	            // When the element has no page, null system information is passed to the engine.
	            var systemInformation = element.Page?.Report.SystemInformation;
	            var value = SystemExpressionEngine.ThreadInstance.ParseAndEval(systemInformation, new PiWebSystemVarUserData(element), expression, out _);
	            result = value != null ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : (double?)null;
	        }
	        catch (Exception)
	        {
	            result = Double.NaN;
	        }
	        return result;
	    }
	}
}
