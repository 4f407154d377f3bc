/*
 * Bit flags that combine; None is zero and AutoSurfaceLine is bit 1.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	[Flags]
	public enum DirPointFlags
	{
		None = 0,
		AutoSurfaceLine = 1,
	}
}
