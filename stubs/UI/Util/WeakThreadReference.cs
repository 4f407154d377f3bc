// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.WeakThreadReference: a weak reference that gives
// its target only to threads that may use it (a WPF object that is not frozen belongs to the thread that made it).
using System;
using System.Windows;
using System.Windows.Threading;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public class WeakThreadReference : WeakReference
	{
		public WeakThreadReference(object target) : base(target)
		{
		}

		/// <summary>The target, or null when it was collected or belongs to another thread.</summary>
		public override object Target
		{
			get
			{
				var target = base.Target;
				if (target is Freezable freezable && freezable.IsFrozen)
					return target;

				if (target is DispatcherObject dispatcherObject && !dispatcherObject.CheckAccess())
					return null;

				return target;
			}
			set => base.Target = value;
		}
	}
}
