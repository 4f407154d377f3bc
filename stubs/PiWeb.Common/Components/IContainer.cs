// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Components.IContainer: a service container.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.Components
{
	public interface IContainer : IDisposable
	{
		T GetInstance<T>();
	}
}
