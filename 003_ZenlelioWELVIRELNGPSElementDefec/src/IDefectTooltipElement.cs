using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// An element that shows defects at known places on the page, one tooltip point per defect.
	/// </summary>
	public interface IDefectTooltipElement
	{
		/// <summary>
		/// The page position of each shown defect, in global coordinates.
		/// </summary>
		IEnumerable<(UnitPoint tooltipLocation, DefectItem defectItem)> GetTooltips();
	}
}
