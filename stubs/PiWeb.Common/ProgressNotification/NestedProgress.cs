// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.NestedProgress: reports the
// progress of a part of a task as progress of the whole (for the CAD deviation analysis merge).
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	/// <summary>
	/// A progress (0 to 1) of a step that covers <c>length</c> of its parent, starting at <c>offset</c>:
	/// step progress p is reported to the parent as offset + p * length.
	/// </summary>
	public class NestedProgress : IProgress<double>
	{
		private readonly IProgress<double> _Parent;
		private readonly double _Offset;
		private readonly double _Length;

		public NestedProgress(IProgress<double> parent, double offset, double length)
		{
			_Parent = parent;
			_Offset = offset;
			_Length = length;
		}

		public void Report(double value)
		{
			_Parent?.Report(_Offset + System.Math.Max(0.0, System.Math.Min(1.0, value)) * _Length);
		}
	}
}
