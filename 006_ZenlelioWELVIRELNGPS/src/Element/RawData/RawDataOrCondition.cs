/*
 * Matches when any child condition matches, so an instance with no children is empty and matches
 * nothing, since Any over no items is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	public class RawDataOrCondition : IRawDataCondition
	{
		public RawDataOrCondition()
		{
			RawDataConditions = new List<IRawDataCondition>().AsReadOnly();
		}

		public RawDataOrCondition(params IRawDataCondition[] conditions)
		{
			// The array is copied, so later changes to the caller's array do not affect this
			// condition.
			RawDataConditions = new List<IRawDataCondition>(conditions).AsReadOnly();
		}

		public ReadOnlyCollection<IRawDataCondition> RawDataConditions { get; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			var other = obj as IRawDataCondition;

			return other != null && Equals(other);
		}

		public override int GetHashCode()
		{
			var hashCode = 19;
			foreach (var condition in RawDataConditions)
			{
				// XOR makes the hash independent of child order.
				hashCode = hashCode ^ condition.GetHashCode();
			}
			return hashCode;
		}

		public bool IsEmpty
		{
			get { return RawDataConditions.Count == 0; }
		}

		public bool Matches(string name, string mimetype)
		{
			return RawDataConditions.Any(c => c.Matches(name, mimetype));
		}

		public bool Equals(IRawDataCondition other)
		{
			var orOther = other as RawDataOrCondition;

			// Equal only to another OR condition with the same children in the same order, each
			// compared through its own Equals.
			return orOther != null && orOther.RawDataConditions.SequenceEqual(RawDataConditions);
		}
	}
}
