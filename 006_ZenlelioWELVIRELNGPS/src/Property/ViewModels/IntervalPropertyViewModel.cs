/*
 * Shows an Interval property as a list of two numbers, lower bound and upper bound, by wrapping
 * its connector in a SpecializedPropertyConnector of doubles. GetValue reads one bound from every
 * wrapped interval, and SetValue writes one bound back by building new intervals.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;


namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class IntervalPropertyViewModel : NumericValueListPropertyViewModel
	{
        public IntervalPropertyViewModel(IPropertyConnector<Interval> propertyConnector, IPropertyMetadata? metadata = null)
		    : base(ToNumericCollectionConnector(propertyConnector), metadata)
		{
		}

		private static IEnumerable<double> GetValue(IPropertyConnector<Interval> propertyConnector, string name)
        {
            // Any name other than LowerBound reads the upper bound, so only the two names
            // registered below are expected.
            return propertyConnector.Values.Select(interval => name == nameof(Interval.LowerBound) ? interval.LowerBound : interval.UpperBound);
		}

		private static void SetValue(IPropertyConnector<Interval> propertyConnector, string name, double value)
        {
            // Intervals are replaced whole: editing one bound keeps the other bound of each current
            // value, e.g. setting the lower bound to 2 on [0, 5] and [1, 8] gives [2, 5] and [2, 8].
            propertyConnector.Values = propertyConnector.Values.Select(interval => name == nameof(Interval.LowerBound) ? new Interval(value, interval.UpperBound) : new Interval(interval.LowerBound, value));
		}

		public static IPropertyConnector ToNumericCollectionConnector(IPropertyConnector<Interval> propertyConnector)
		{
			// The order of the names array sets the order of the two entries: lower bound first,
			// then upper bound.
			return new SpecializedPropertyConnector<Interval, double>(propertyConnector, new[] { nameof(Interval.LowerBound), nameof(Interval.UpperBound) }, GetValue, SetValue);
		}
	}
}
