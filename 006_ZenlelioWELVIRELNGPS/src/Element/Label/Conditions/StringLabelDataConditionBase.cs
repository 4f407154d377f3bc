/*
 * Base class for label conditions that test string values. It mirrors the numeric base but reports
 * String argument types and String as the supported type. Both arguments start as empty strings
 * and are returned unparsed. The argument count passed to the constructor decides whether one or
 * two argument types are reported.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions
{
	public abstract class StringLabelDataConditionBase : LabelDataCondition
	{
		private readonly LabelDataConditionArgumentCount _ArgumentCount;
	
		public override IEnumerable<SystemVarDataType> ArgumentTypes { get; } = new SystemVarDataType[0];
	
		
		protected StringLabelDataConditionBase(LabelDataConditionCategory category, LabelDataConditionArgumentCount argumentCount)
	       : base(category)
		{
			this._ArgumentCount = argumentCount;
			// Any count other than one or two leaves ArgumentTypes as the empty array from its
			// initializer.
			switch (_ArgumentCount)
			{
				case LabelDataConditionArgumentCount.OneArgument:
					ArgumentTypes = new[] { SystemVarDataType.String };
				break;
				case LabelDataConditionArgumentCount.TwoArguments:
					ArgumentTypes = new[] { SystemVarDataType.String, SystemVarDataType.String };
				break;
			}
			// Both arguments are set whatever the count, so StringArgument2 never reads an unset
			// value.
			this.SetFirstArgument(string.Empty);
			this.SetSecondArgument(string.Empty);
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
	        get { return SystemVarDataType.String; }
	    }
	}
}
