/*
 * A picture background style that names GageRRPictureElementBackgroundStyle as its element style
 * through ElementStyleType. It carries a StatusImages set, which defaults to the bullet images.
 * Equality, hashing and XML persistence cover StatusImages as well as the base state.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
	using System;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.Element.Label;
	using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;


	[System.ComponentModel.Browsable(true)]
	public sealed class GageRRPictureBackgroundStyle : PictureBackgroundStyle
	{
		public override String Name => ResourceHelper.Get<GageRRPictureBackgroundStyle>("GageRRPictureBackgroundStyle_Name");

		protected internal override Type ElementStyleType { get; } = typeof(GageRRPictureElementBackgroundStyle);


		[I18NName("Prop.StatusImages", typeof(GageRRPictureBackgroundStyle))]
		[I18NDescription("StatusImages", typeof(GageRRPictureBackgroundStyle))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public StatusImages StatusImages
		{
			get => _StatusImages;
			set
			{
				_StatusImages = value;
				// Change notification uses the property name "StatusImages", matching the
				// serialized node name.
				OnChanged("StatusImages");
			}
		}


		private StatusImages _StatusImages = DefaultStatusImages.Bullets;

		public override Boolean Equals(Object obj)
		{
			// Image sets are compared by Name alone. GetHashCode uses the same Name, so styles
			// that compare equal also hash alike.
			return obj is GageRRPictureBackgroundStyle picStyle
				   && base.Equals(obj)
				   && StatusImages.Name == picStyle.StatusImages.Name;
		}


		public override Int32 GetHashCode()
		{
			return base.GetHashCode() ^ StatusImages.Name.GetHashCode();
		}


		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			node.PushNode("StatusImages");
			StatusImages.Serialize(node);
			node.PopNode();
		}


		public override Boolean Deserialize(IReadableNode node)
		{
			// The base class gets the first chance at each child node. Only an unclaimed
			// "StatusImages" node is read here, into the current _StatusImages instance. Returning
			// false tells the caller the node was not handled.
			if (base.Deserialize(node)) return true;

			if (node.Name == "StatusImages")
			{
				node.Deserialize(_StatusImages);
				return true;
			}

			return false;
		}


		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			base.AdjustProperties(propertyDescriptors);

			// The inherited "Image" property is removed from the property grid, which leaves
			// StatusImages as the picture setting shown.
			propertyDescriptors.Remove("Image");
		}
	}
}
