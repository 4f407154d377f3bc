namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Selects the preset or automatic filtering of flush and gap points.
	/// </summary>
	public enum FlushGapPointType
	{
        //automatically filter flush points based on inlet gap part
        Inlet,

        //automatically filter flush points based on outlet gap part
        Outlet,

        //filter flush points preset
        Flush,

        //filter gap points preset
        Gap,
    }
}
