/*
 * Declares the class InspectionPlanHelpers, which has no members.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class InspectionPlanHelpers
	{
	}
}
