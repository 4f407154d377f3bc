namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System.Text.RegularExpressions;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	/// <summary>
	/// Defines class <see cref="MeshModelVersionMaskRegex"/> that is used to mask a mesh model path.
	/// This info is used to compare two different versions with each other in order to deliver distinctions from the various versions.
	/// </summary>
	public class MeshModelVersionMaskRegex : ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelVersionMaskRegex"/> class.
		/// </summary>
		public MeshModelVersionMaskRegex()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelVersionMaskRegex"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="regex">The regular expression.</param>
		public MeshModelVersionMaskRegex( string name, string regex )
		{
			Name = name;
			Regex = regex;
		}

		/// <summary>
		/// Gets or sets the name for this regex.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the regular expression.
		/// </summary>
		/// <value>
		/// The regular expression.
		/// </value>
		public string Regex
		{
			get;
			private set;
		}

		/// <summary>
		/// Masks the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>returns the masked name.</returns>
		public string MaskName( string name )
		{
			if ( string.IsNullOrEmpty( Regex ) )
			{
				return name;
			}

			// The pattern is built on every call. Matching ignores case, and with Singleline the
			// dot also matches newlines.
			Regex versionRegex = new Regex( Regex, RegexOptions.IgnoreCase | RegexOptions.Singleline );

			Match match = versionRegex.Match( name );

			if ( match.Success )
			{
				// Each captured group is overwritten with the same number of underscores, so the
				// length and all positions stay the same and later groups' indexes remain valid.
				// For example, with the groups "abc" and "12", those spots become "___" and "__".
				for ( int i = 1; i < match.Groups.Count; i++ )
				{
					Group group = match.Groups[i];

					name = name.Substring( 0, group.Index ) + new string( '_', group.Length ) + name.Substring( group.Index + group.Length );
				}
			}

			return name;
		}

		#region Overrides of Object

		/// <inheritdoc />
		public override bool Equals( object obj )
		{
			// Name is left out, so masks are equal whenever their patterns match.
			return obj is MeshModelVersionMaskRegex regex && regex.Regex == Regex;
		}
		/// <inheritdoc />
		public override int GetHashCode()
		{
			return Regex?.GetHashCode() ?? 0;
		}
		#endregion

		#region ISerializable Member

		/// <inheritdoc />
		public void Serialize( IWritableNode node )
		{
			node.PushNode( "MeshModelVersionMaskRegex" );

			node.WriteStringElement( "Name", Name );
			node.WriteStringElement( "Regex", Regex );

			node.PopNode();
		}

		/// <inheritdoc />
		public bool Deserialize( IReadableNode node )
		{
			// Returns false without changing anything when the node is not a mask node.
			if ( node.Name != "MeshModelVersionMaskRegex" )
			{
				return false;
			}

			foreach ( IReadableNode childNode in node.ReadNodes() )
			{
				switch ( childNode.Name )
				{
					case "Name":
						Name = childNode.ReadStringElement();
						break;

					case "Regex":
						Regex = childNode.ReadStringElement();
						break;
				}
			}

			return true;
		}

		#endregion
	}
}
