namespace Zenlelio.WELVIREL.NGPS.Data.Assets
{
	using System;
	using System.Text;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.MeshModel;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	/// <summary>
	/// Defines class <see cref="MeshModelUpdateSettings"/> that represents the information how to update a mesh model asset.
	/// </summary>
	public class MeshModelUpdateSettings : IExtendedSerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelUpdateSettings"/> class.
		/// </summary>
		public MeshModelUpdateSettings()
		{
			UpdateMode = MeshModelUpdateMode.None;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelUpdateSettings"/> class.
		/// </summary>
		/// <param name="mode">The mode.</param>
		public MeshModelUpdateSettings(MeshModelUpdateMode mode)
		{
			UpdateMode = mode;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MeshModelUpdateSettings"/> class.
		/// </summary>
		/// <param name="regex">The regular expression.</param>
		public MeshModelUpdateSettings(MeshModelVersionMaskRegex regex)
		{
			UpdateMode = MeshModelUpdateMode.RegexMask;
			VersionMaskRegex = regex;
		}

		/// <summary>
		/// Gets or sets the mode for updating mesh models.
		/// </summary>
		/// <value>
		/// The update mode.
		/// </value>
		public MeshModelUpdateMode UpdateMode
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the mesh model version mask regex.
		/// </summary>
		/// <value>
		/// The mesh model version mask regex.
		/// </value>
		public MeshModelVersionMaskRegex VersionMaskRegex
		{
			get;
			set;
		}

		/// <summary>
		/// Create default settings.
		/// </summary>
		/// <returns>Returns the default settings.</returns>
		public static MeshModelUpdateSettings CreateDefaultSettings()
		{
			if ( QdbConfiguration.Configuration.PiWebMode == PiWebMode.Valvivia )
			{
				// In this PiWeb mode the default is a version mask whose two capture groups blank
				// out parts of the name before comparison; otherwise no update mode is set.
				return new MeshModelUpdateSettings( new MeshModelVersionMaskRegex( "Version", ".{23}(...).{5}(.*)" ) );
			}

			return new MeshModelUpdateSettings();
		}

		#region Overrides of Object

		/// <inheritdoc />
		public override string ToString()
		{
			LocalizableEnumConverter converter = new LocalizableEnumConverter( typeof( MeshModelUpdateMode ) );

			StringBuilder sb = new StringBuilder();

			// A regex mode with no regex falls back to the localized enum name.
			if ( UpdateMode == MeshModelUpdateMode.RegexMask && VersionMaskRegex != null )
			{
				sb.Append( VersionMaskRegex.Name );
			}
			else
			{
				sb.Append( converter.ConvertToString( UpdateMode ) );
			}

			return sb.ToString();
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// The hash uses the regex pattern only, which matches Equals, so two masks with the
			// same pattern but different names count as equal.
			return UpdateMode.GetHashCode() ^ ( VersionMaskRegex?.GetHashCode() ?? 0 );
		}

		/// <inheritdoc />
		public override bool Equals( object obj )
		{
			return obj is MeshModelUpdateSettings s && s.UpdateMode == UpdateMode && Equals( s.VersionMaskRegex, VersionMaskRegex );
		}

		#endregion

		#region Implementation of ISerializable

		/// <inheritdoc />
		public void Serialize( IWritableNode node )
		{
			node.WriteEnumElement( "UpdateMode", UpdateMode );

			// No regex means no regex node is written; on reading, BeginDeserialization clears it
			// so an absent node leaves it null.
			VersionMaskRegex?.Serialize( node );
		}

		/// <inheritdoc />
		public bool Deserialize( IReadableNode rootNode )
		{
			foreach ( IReadableNode node in rootNode.ReadNodes() )
			{
				switch ( node.Name )
				{
					case "UpdateMode":
						UpdateMode = node.ReadEnumElement<MeshModelUpdateMode>();
						break;

					case "MeshModelVersionMaskRegex":
						MeshModelVersionMaskRegex regex = new MeshModelVersionMaskRegex();
						regex.Deserialize( node );
						VersionMaskRegex = regex;
						break;
				}
			}

			return true;
		}

		#endregion

		#region Implementation of IExtendedSerializable

		/// <inheritdoc />
		public void BeginDeserialization( Version version )
		{
			VersionMaskRegex = null;
		}

		/// <inheritdoc />
		public void EndDeserialization( Version version )
		{
		}

		#endregion
	}
}
