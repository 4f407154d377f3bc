using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	/// Extends IContainer with separate resolvers for instances and for elements.
	/// </summary>
	public interface IReportContainer : IContainer {
		Zenlelio.WELVIREL.PiWeb.Common.Components.IInstanceResolver InstanceResolver { get; }
		IElementResolver ElementResolver { get; }
	}

	public interface IReportInitializer {
		void InitializeReport(Report report);
	}
}
