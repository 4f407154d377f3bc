using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.RawData;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// Defect consumer that also offers its defects and, for a given consuming element, the indices of
	/// the defects that element should see.
	/// </summary>
	public interface IDefectIndexFilterElement : IRawDataAssetConsumer<DefectItem>
	{
		IReadOnlyList<DefectItem> Defects { get; }

		/// <returns>The indices into <see cref="Defects"/>, or null when all defects apply.</returns>
		ICollection<int> GetDefectIndexFilter(Element consumer);
	}
}
