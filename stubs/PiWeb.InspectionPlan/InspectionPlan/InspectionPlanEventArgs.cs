// Stand-in for the outside inspection plan library: the event arguments of the inspection plan models and trees.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	/// <summary>Names the paths that an event concerns.</summary>
	public class PathEventArgs : EventArgs
	{
		public PathEventArgs( params PathInformation[] paths )
			: this( (IEnumerable<PathInformation>)paths )
		{ }

		public PathEventArgs( IEnumerable<PathInformation> paths )
		{
			Paths = paths?.Where( p => p != null ).ToArray() ?? new PathInformation[ 0 ];
		}

		public PathInformation[] Paths { get; }
	}

	/// <summary>Names the entities whose attributes changed, and the keys.</summary>
	public class AttributeEventArgs : PathEventArgs
	{
		public AttributeEventArgs( IEnumerable<PathInformation> paths, IEnumerable<ushort> keys )
			: base( paths )
		{
			Keys = keys?.ToArray() ?? new ushort[ 0 ];
		}

		public ushort[] Keys { get; }
	}

	/// <summary>Tells which paths were checked (true) or unchecked (false).</summary>
	public class CheckedChangedEventArgs : EventArgs
	{
		public CheckedChangedEventArgs( IDictionary<PathInformation, bool> checkInfo )
		{
			CheckInfo = checkInfo ?? new Dictionary<PathInformation, bool>();
		}

		public IDictionary<PathInformation, bool> CheckInfo { get; }
	}
}
