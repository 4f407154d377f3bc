/*
 * Contract FormplotAxis.GetLabels calls, passing the whole axis to label.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public interface IAxisLabelProvider
	{
		IEnumerable<AxisLabel> ComputeLabels(FormplotAxis axis);
	}
}
