// Stand-in for the context that the outside IReadableNode.Context hands out: what all nodes of one read share.
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public sealed class DeserializationContext
	{
		/// <summary>
		/// The version that data counts as when it names none: it was written in the current format.
		/// </summary>
		public static readonly Version CurrentVersion = new Version(int.MaxValue, 0);

		public DeserializationContext(Version version = null, IInstanceResolver instanceResolver = null)
		{
			Version = version ?? CurrentVersion;
			InstanceResolver = instanceResolver;
		}

		public Version Version { get; private set; }

		/// <summary>
		/// Creates the objects named by type information, where set; else they are created by their parameterless constructor.
		/// </summary>
		public IInstanceResolver InstanceResolver { get; set; }

		public void SetVersion(Version version)
		{
			Version = version ?? CurrentVersion;
		}
	}
}
