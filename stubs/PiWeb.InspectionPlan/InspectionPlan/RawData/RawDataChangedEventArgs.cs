// Stand-in for the outside inspection plan library: the event data of a change to the raw data (files) of entities
// (for RawDataMeshModelConnector).
using System;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	public class RawDataChangedEventArgs : EventArgs
	{
	}
}
