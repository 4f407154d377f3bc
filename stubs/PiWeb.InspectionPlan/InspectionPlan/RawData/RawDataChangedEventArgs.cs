// Stand-in for the outside inspection plan library: the event data of a change to the raw data (files) of entities
// (added by qdb6 for RawDataMeshModelConnector; owner may extend).
using System;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	public class RawDataChangedEventArgs : EventArgs
	{
	}
}
