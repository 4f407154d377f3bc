/*
 * Wraps an attribute condition with a mode that decides whether it follows a page-level condition,
 * is blanked out, or keeps its own operation and value. Choosing InheritFromPage through the
 * ConfigMode setter or SetPageDescription copies the stored page condition's fields into this
 * instance. Choosing Ignore sets Equal with an empty value. GetResultingCondition builds a new
 * condition for the current mode and leaves this object unchanged.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class AmsAttributeConditionDescription : AttributeConditionDescription, IEquatable<AmsAttributeConditionDescription>
	{
		/// <summary>
		/// New instances inherit from the page until another mode is set.
		/// </summary>
		private AmsConfigMode _ConfigMode = AmsConfigMode.InheritFromPage;
		/// <summary>
		/// Stays null after the parameterless constructor, so inheriting copies nothing until
		/// SetPageDescription is called.
		/// </summary>
		private AttributeConditionDescription _PageDescription = null;

		public AmsAttributeConditionDescription()
			: base()
		{
		}
		
		public AmsAttributeConditionDescription(AttributeConditionDescription pageDescription)
			: base(pageDescription.Definition, pageDescription.Operation, pageDescription.Value)
		{
			SpecialOperation = pageDescription.SpecialOperation;
			_PageDescription = pageDescription;
		}

		[XmlElement("ConfigMode")]
		public AmsConfigMode ConfigMode
		{
			get
			{
				return _ConfigMode;
			}
			set
			{
				_ConfigMode = value;
				// Overwrite has no case, so the current fields are kept for editing.
				switch (_ConfigMode)
				{
					case AmsConfigMode.InheritFromPage:
						ResetToPageDescription();
						break;
					case AmsConfigMode.Ignore:
						RemoveCondition();
						break;
				}
			}
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as AmsAttributeConditionDescription);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ ConfigMode.GetHashCode();
		}

		public AttributeConditionDescription GetResultingCondition()
		{
			AttributeConditionDescription resultingCondition;
			
			switch (ConfigMode)
			{
				case AmsConfigMode.InheritFromPage:
					if (_PageDescription != null)
					{
						resultingCondition = new AttributeConditionDescription(_PageDescription.Definition, _PageDescription.Operation, _PageDescription.Value);
						resultingCondition.SpecialOperation = _PageDescription.SpecialOperation;          
					}
					else
					{
						// Without a page condition, inheriting gives the same Equal, empty-value
						// condition as Ignore.
						resultingCondition = new AttributeConditionDescription(Definition, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation.Equal, "");
					}
					break;

				case AmsConfigMode.Ignore:
					// Unlike the other branches, this one does not copy SpecialOperation.
					resultingCondition = new AttributeConditionDescription(Definition, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation.Equal, "");
					break;

				case AmsConfigMode.Overwrite:
					resultingCondition = new AttributeConditionDescription(Definition, Operation, Value);
					resultingCondition.SpecialOperation = SpecialOperation;
					break;

				default:
					throw new InvalidOperationException(String.Format("Unknown ams config mode: {0}", ConfigMode));
			}

			return resultingCondition;
		}

		private void ResetToPageDescription()
		{
			if (_PageDescription == null)
			{
				return;
			}

			this.Definition = _PageDescription.Definition;
			this.Operation = _PageDescription.Operation;
			this.Value = _PageDescription.Value;
			this.SpecialOperation = _PageDescription.SpecialOperation;
		}

		private void RemoveCondition()
		{
			// Definition and SpecialOperation are left as they are.
			this.Operation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation.Equal;
			this.Value = "";
		}

		public AttributeConditionDescription GetPageDescription()
		{
			return _PageDescription;
		}

		public void SetPageDescription(AttributeConditionDescription pageDescription)
		{
			_PageDescription = pageDescription;
			// In Ignore or Overwrite mode, the stored reference matters only if the mode later
			// switches back to inheriting.
			if (ConfigMode == AmsConfigMode.InheritFromPage)
			{
				ResetToPageDescription();
			}
		}

		public bool Equals(AmsAttributeConditionDescription other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Instances with equal fields but different modes are unequal.
			if (ConfigMode != other.ConfigMode)
			{
				return false;
			}

			return base.Equals(other);
		}
	}
}
