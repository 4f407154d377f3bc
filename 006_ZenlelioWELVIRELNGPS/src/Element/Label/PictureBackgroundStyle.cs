/*
 * Defines a background style that draws an image inside a report element, and the per-element
 * style that renders it. The definition holds the image, its alignment and whether it is scaled to
 * fit. It writes the image as raw data together with its name, MD5 and length. Update copies the
 * image into the element style. Render then sizes the image, places it inside a margin
 * proportional to the element and clips it to the element's outline.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Background style for elements with a image on background.
    /// </summary>
    [Browsable(true)]
    public class PictureBackgroundStyle : BackgroundStyle<PictureBackgroundStyle, PictureElementBackgroundStyle>
    {
        /// <inheritdoc />
        public override String Name
        {
            get { return ResourceHelper.Get(typeof(PictureBackgroundStyle), "Name"); }
        }

        /// <summary>
        /// Name of image file
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Image", typeof(PictureBackgroundStyle))]
        [I18NDescription("Image", typeof(PictureBackgroundStyle))]
        [EditorProperty]
        public MemoryEfficientImage Image
        {
            get
            {
                return _Image;
            }
            set
            {
                // Every assignment raises a change notification, even when the value is unchanged;
                // the same holds for Alignment and ScaleImage.
                _Image = value;

                OnChanged("Image");
            }
        }

        /// <summary>
        /// Alignment of icon in background
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Alignment", typeof(PictureBackgroundStyle))]
        [I18NDescription("Alignment", typeof(PictureBackgroundStyle))]
        [EditorProperty]
        [EnumPropertyMetadata(ResourceType = typeof(PictureAlignment))]
        public PictureAlignment Alignment
        {
            get
            {
                return _Alignment;
            }
            set
            {
                _Alignment = value;

                OnChanged("Alignment");
            }
        }

        /// <summary>
        /// Scale image on element size (aspect ratio is respected)
        /// </summary>
        [Style(false)]
        [I18NName("Prop.ScaleImage", typeof(PictureBackgroundStyle))]
        [I18NDescription("ScaleImage", typeof(PictureBackgroundStyle))]
        [DefaultValue(false)]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public bool ScaleImage
        {
            get
            {
                return _ScaleImage;
            }
            set
            {
                _ScaleImage = value;

                OnChanged("ScaleImage");
            }
        }

        /// <inheritdoc />
        public override Boolean Equals(Object obj)
        {
            var style = obj as PictureBackgroundStyle;

            if(style == null)
            {
                return false;
            }

            // Image is compared with ==, and GetHashCode below uses 0 for a missing image so a
            // null image still hashes.
            return (Alignment == style.Alignment) &&
                   (Image == style.Image) &&
                   (ScaleImage == style.ScaleImage);
        }

        /// <inheritdoc />
        public override Int32 GetHashCode()
        {
            return this.ScaleImage.GetHashCode() ^
                   this.Alignment.GetHashCode() ^
                   (this._Image != null ? this._Image.GetHashCode() : 0);
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            // The image block is left out entirely when no image is set; alignment and scaling are
            // always written.
            if(Image != null)
            {
                node.PushNode("Image");

                node.WriteRawData(Image, Image.Name, true,
                    (s, i) =>
                    {
                        i.SerializedImage.WriteToStream(s);
                    },
                    true, Image.MD5, true, Image.Length);

                node.PopNode();
            }

            node.WriteEnumElement("Alignment", Alignment);
            node.WriteBooleanElement("ScaleImage", ScaleImage);
        }

        /// <inheritdoc />
        public override Boolean Deserialize(IReadableNode node)
        {
            switch(node.Name)
            {
                case "Image":
                    // The image is rebuilt from the raw buffer and its stored name through
                    // CreateInterned.
                    _Image = node.ReadRawData(e => MemoryEfficientImage.CreateInterned(e.GetSerializedObjectBuffer(), e.Name));
                    break;

                case "ScaleImage":
                    _ScaleImage = node.ReadBooleanElement();
                    break;

                case "Alignment":
                    _Alignment = node.ReadEnumElement<PictureAlignment>();
                    break;

                // Unknown node names return false so the caller can handle them elsewhere; the
                // base class is not consulted here.
                default:
                    return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override void BeginDeserialization(Version version)
        {
            // Clearing the image before reading means a document without an Image node ends up
            // with no image rather than keeping the previous one.
            _Image = null;
        }

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors["Image"].EditorProperties.Position = 10;
            propertyDescriptors["ScaleImage"].EditorProperties.Position = 11;
            propertyDescriptors["Alignment"].EditorProperties.Position = 12;
        }

        private PictureAlignment _Alignment;
        protected MemoryEfficientImage _Image;
        private bool _ScaleImage = true;
    }

    /// <summary>
    /// Element background style for elements which displays an image in the background.
    /// </summary>
    public class PictureElementBackgroundStyle : ElementBackgroundStyle<PictureBackgroundStyle, PictureElementBackgroundStyle>
    {
        /// <summary>
        /// Filled by Update from the definition; Render draws nothing while it is null, so Update
        /// has to run first.
        /// </summary>
        protected MemoryEfficientImage BackgroundImage;

        /// <inheritdoc />
        public override void Update(Element targetElement)
        {
            BackgroundImage = StyleDefinition.Image;
        }

        /// <inheritdoc />
        public override void Render(Element parent, DrawingContext dc, ReportRenderOptions renderOptions)
        {
            if (BackgroundImage != null)
            {
                UnitSize elementSize = parent.Transform.Size;

                ImageSource imageSource = BackgroundImage.GetImageSource(elementSize, renderOptions);

                // Half the border pen width, or 0 when the element has no border.
                double borderOffset = (parent.Border.Type == BorderType.None) ?
                                        0.0 : parent.Border.Pen.Width / 2.0;
                // The margin is 5% of the shorter side minus the pen offset, plus the offset: for
                // a 40 × 20 mm element with a 0.4 mm pen, 0.05 × (20 − 0.2) + 0.2 = 1.19 mm.
                UnitValue border = new UnitValue((0.05 * (Math.Min(elementSize.AsMm.Width, elementSize.AsMm.Height) - borderOffset)) + borderOffset, PageUnit.Mm);
                // Image source sizes are in units of 1/96 inch, so dividing by 96 gives inches.
                UnitSize unscaledSize = new UnitSize(imageSource.Width / 96, imageSource.Height / 96, PageUnit.Inch);
                UnitSize imageSize = unscaledSize;

                if (StyleDefinition.ScaleImage)
                {
                    // The image keeps its aspect ratio and fits into the element minus the margin
                    // on every side; for the 40 × 20 mm case that area is 37.62 × 17.62 mm.
                    imageSize = CalcImageSize(imageSource.Width / imageSource.Height, new UnitSize((Vector)elementSize.AsMm - new Vector(2 * border.AsMm, 2 * border.AsMm), PageUnit.Mm).AsMm);
                }
                else
                {
                    // Unscaled images are enlarged proportionally so that neither side is below 5
                    // mm: a 3 × 6 mm image becomes 5 × 10 mm.
                    if (imageSize.Width.AsMm < 5.0)
                    {
                        imageSize = new UnitSize(5d, imageSize.Height.AsMm * (5 / imageSize.Width.AsMm), PageUnit.Mm);
                    }
                    if (imageSize.Height.AsMm < 5.0)
                    {
                        imageSize = new UnitSize(imageSize.Width.AsMm * (5 / imageSize.Height.AsMm), 5d, PageUnit.Mm);
                    }
                }

                // Left alignment is the fallback: x is the margin and the image is centered
                // vertically. Center ignores the margin and centers on both axes. Right puts the
                // image's right edge one margin from the element's right side.
                UnitPoint pos = new UnitPoint(border, (elementSize.Height - imageSize.Height) / 2);
                if (StyleDefinition.Alignment == PictureAlignment.Center)
                {
                    pos = new UnitPoint(((Vector)elementSize.AsMm - (Vector)imageSize.AsMm) / 2, PageUnit.Mm);
                }
                else if (StyleDefinition.Alignment == PictureAlignment.Right)
                {
                    pos = new UnitPoint(elementSize.Width - border - imageSize.Width, (elementSize.Height - imageSize.Height) / 2);
                }

                // Clipping to the element outline cuts off any part of the image that reaches past
                // the element.
                dc.PushClip(parent.ElementPath);
                dc.DrawImage(imageSource, new Rect(pos.AsMm, imageSize.AsMm));
                dc.Pop();
            }
        }

        private UnitSize CalcImageSize(double ratio, Size size)
        {
            // Negative available sizes, which occur when the margins exceed the element, are
            // clamped to 0.
            double width = Math.Max(0.0, size.Width);
            double height = Math.Max(0.0, size.Height);

            // When the ratio or height is not positive, the clamped size is returned unchanged.
            // Otherwise the side that is too long is shortened. For 37.62 × 17.62 mm and ratio 2,
            // 37.62 / 17.62 ≈ 2.14 > 2, so width becomes 35.24 mm and height stays 17.62 mm.
            if ((ratio > 0.0) && (height > 0.0))
            {
                if ((width / height) > ratio)
                {
                    width = height * ratio;
                }
                else
                {
                    height = width / ratio;
                }
            }

            return new UnitSize(width, height, PageUnit.Mm);
        }
    }
}
