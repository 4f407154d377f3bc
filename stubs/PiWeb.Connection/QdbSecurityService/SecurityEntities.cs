// Stand-in for the connection library's security service: users, groups (authorities) and their security ids.
using System;
using System.Linq;
using System.Xml.Serialization;

namespace QdbSecurityService
{
	public enum SidType
	{
		User,
		Authority
	}

	/// <summary>A security id: the name of a user or group.</summary>
	public class Sid : IEquatable<Sid>
	{
		public Sid()
		{ }

		public Sid( string name, SidType sidType )
		{
			Name = name;
			SidType = sidType;
		}

		public string Name { get; set; }

		public SidType SidType { get; set; }

		public bool Equals( Sid other ) => other is not null && SidType == other.SidType && string.Equals( Name, other.Name, StringComparison.OrdinalIgnoreCase );

		public override bool Equals( object obj ) => Equals( obj as Sid );

		public override int GetHashCode() => ( Name?.ToLowerInvariant().GetHashCode() ?? 0 ) ^ (int)SidType;
	}

	[XmlInclude( typeof( User ) )]
	[XmlInclude( typeof( Authority ) )]
	public abstract class AbstractSecurityEntity
	{
		public string Name { get; set; }

		[XmlIgnore]
		public abstract Sid Sid { get; }
	}

	public class Authority : AbstractSecurityEntity
	{
		public string Description { get; set; }

		public override Sid Sid => new Sid( Name, SidType.Authority );
	}

	public class User : AbstractSecurityEntity
	{
		public Authority[] GrantedAuthorities { get; set; }

		public bool Enabled { get; set; } = true;

		public override Sid Sid => new Sid( Name, SidType.User );

		public bool IsInGroup( Authority group ) => group != null && ( GrantedAuthorities ?? new Authority[ 0 ] ).Any( a => string.Equals( a.Name, group.Name, StringComparison.OrdinalIgnoreCase ) );
	}
}
