using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	/// <summary>
	/// Raw data condition that holds only when all of its conditions hold.
	/// </summary>
	public class RawDataAndCondition : IRawDataCondition
	{
		public RawDataAndCondition()
		{
			RawDataConditions = new List<IRawDataCondition>().AsReadOnly();
		}

		/// <summary>
		/// The array is copied, so later changes to the caller's array do not affect this
		/// condition.
		/// </summary>
		public RawDataAndCondition(params IRawDataCondition[] conditions)
		{
			RawDataConditions = new List<IRawDataCondition>(conditions ?? new IRawDataCondition[0]).AsReadOnly();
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
			var hashCode = 23;
			foreach (var condition in RawDataConditions)
			{
				hashCode = hashCode ^ condition.GetHashCode();
			}
			return hashCode;
		}

		/// <summary>
		/// Empty when it restricts nothing: no conditions, or only empty ones (e.g. the name and
		/// mime type conditions of <see cref="RawDataOptions"/> built from null).
		/// </summary>
		public bool IsEmpty
		{
			get { return RawDataConditions.All(c => c.IsEmpty); }
		}

		/// <summary>
		/// An empty And condition matches everything, since All over no items is true.
		/// </summary>
		public bool Matches(string name, string mimetype)
		{
			return RawDataConditions.All(c => c.Matches(name, mimetype));
		}

		public bool Equals(IRawDataCondition other)
		{
			var andOther = other as RawDataAndCondition;

			return andOther != null && andOther.RawDataConditions.SequenceEqual(RawDataConditions);
		}
	}
}
