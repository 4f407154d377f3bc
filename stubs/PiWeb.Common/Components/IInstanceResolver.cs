// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Components.IInstanceResolver: creates objects of a given type.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Components
{
	public interface IInstanceResolver
	{
		object Resolve(Type type);

		T Resolve<T>();
	}
}
