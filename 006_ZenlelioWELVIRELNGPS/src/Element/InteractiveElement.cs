/*
 * Base for elements that users interact with. It adds tab-order settings and an enabled flag, each
 * raising OnChanged only on a real change. Subclasses decide through TabStopEnabled whether the
 * tab settings apply at all; when they do not, IsTabStop reads false, the tab setters do nothing
 * and nothing is saved. BeginDeserialization resets the tab fields before Deserialize reads
 * elements, so an element missing from the input leaves its default, and Serialize writes only
 * non-default values.
 */
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	[I18NCategory("InteractiveElements", typeof(KnownElementCategories))]
	[ToolboxVisible( true )]
	public abstract class InteractiveElement : Element
	{
		/// <summary>
		/// -1 means no explicit index; lower values are clamped to -1.
		/// </summary>
		private int _TabIndex = -1;
		private bool _IsTabStop = true;
		private bool _Enabled = true;

		protected InteractiveElement( Zenlelio.WELVIREL.Globals.UnitSize initialSize, AllowedTransformation allowedTransformation = AllowedTransformation.Location | AllowedTransformation.Rotation | AllowedTransformation.Size ) : base( initialSize, allowedTransformation )
		{

		}

		public bool IsTabStop
		{
			get => TabStopEnabled && _IsTabStop;

			set
			{
				if (TabStopEnabled && value != _IsTabStop)
				{
					_IsTabStop = value;
					OnChanged( nameof(IsTabStop) );
				}
			}
		}

		public int TabIndex
		{
			get => _TabIndex;

			set
			{
				// Clamps, for example -5 becomes -1.
				value = value < -1 ? -1 : value;
				if (TabStopEnabled && value != _TabIndex)
				{
					_TabIndex = value;
					OnChanged( nameof(TabIndex) );
				}
			}
		}

		public bool Enabled
		{
			// In design mode this reads false unless the subclass allows design-time interaction;
			// the stored value is kept.
			get => ( !DesignMode || AllowDesignTimeInterAction ) && _Enabled;

			set
			{
				if (_Enabled != value)
				{
					_Enabled = value;
					OnChanged( nameof(Enabled) );
				}
			}
		}

		public abstract bool TabStopEnabled { get; }

		public abstract bool AllowDesignTimeInterAction { get; }

		public System.Windows.Media.ImageSource Thumbnail { get; set; }

		protected override ModificationHelper InitializeModificationHelper()
		{
			return new InteractiveElementModificationHelper( this );
		}

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			if (TabStopEnabled)
			{
				if (!IsTabStop)
				{
					node.WriteBooleanElement( "IsTabStop", false );
				}

				if (TabIndex > -1)
				{
					node.WriteIntegerElement( "TabIndex", TabIndex );
				}
			}
		}

		public override bool Deserialize( IReadableNode node )
		{
			// The base class gets the first chance; true means the node was consumed.
			if (base.Deserialize( node ))
			{
				return true;
			}

			switch (node.Name)
			{
				case "IsTabStop":

					if (TabStopEnabled)
					{
						// Assigns the field directly, so no OnChanged is raised during loading,
						// and TabIndex is not clamped.
						_IsTabStop = node.ReadBooleanElement();
					}

					// Consumed even when tab stops are disabled, so the value is silently ignored.
					return true;

				case "TabIndex":

					if (TabStopEnabled)
					{
						_TabIndex = node.ReadIntegerElement();
					}

					return true;

				default:
					return false;
			}
		}

		public override void BeginDeserialization( System.Version version )
		{
			base.BeginDeserialization( version );

			_IsTabStop = true;
			_TabIndex = -1;
		}
	}
}
