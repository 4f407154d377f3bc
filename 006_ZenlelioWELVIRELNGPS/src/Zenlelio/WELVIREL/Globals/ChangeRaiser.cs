using System.Runtime.CompilerServices;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Base of objects whose properties report their changes; the change goes out through the object's own
	/// <see cref="IRaiseChangedExplicitly.RaiseChanged"/>, naming the property that changed.
	/// </summary>
	public abstract class ChangeRaiser
	{
		protected void RaiseChanged([CallerMemberName] string propertyName = null)
		{
			(this as IRaiseChangedExplicitly)?.RaiseChanged(propertyName);
		}
	}
}
