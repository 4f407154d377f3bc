/*
 * Renders a single picture, held either as a WPF ImageSource or as a MemoryEfficientImage,
 * stretched to fill the element's size. The size defaults to 30 × 30 mm and the element allows no
 * transformation. The two sources exclude each other: setting one clears the other and the cached
 * destination rectangle, which DestinationRect recomputes lazily and which a "Size" change also
 * invalidates. Static helpers fit a rectangle to an aspect ratio and convert between full and
 * trimmed rectangles, using fractional trimming rectangles in the unit square with optional
 * mirroring. Serialization writes only the MemoryEfficientImage, compressed first; deserialization
 * fills the field directly, and EndDeserialization drops the cache and raises one change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    [ToolboxVisible(false)]
    public class TooltipImageElement : NGPS.Element.Element
    {
        /// <summary>
        /// Trimming rectangle that covers the whole unit square, so applying it trims nothing.
        /// </summary>
        public readonly static Rect DefaultTrimmingRect = new Rect(0, 0, 1, 1);

        private ImageSource _ImageSource;
        private MemoryEfficientImage _Image;
        /// <summary>
        /// Cached target rectangle; null means CalcDestinationRect must run on the next read of
        /// DestinationRect.
        /// </summary>
        private Rect? _DestinationRect;

        public TooltipImageElement()
            : base(new UnitSize(30, 30, PageUnit.Mm),
            AllowedTransformation.None)
        {
        }

        public ImageSource ImageSource
        {
            get { return _ImageSource; }
            set
            {
                // An equal value returns early, so no change notification or mirror reset happens.
                if (Equals(value, _ImageSource))
                    return;

                _ImageSource = value;
                _Image = null;
                _DestinationRect = null;
                // A new ImageSource also resets both mirror flags, which the Image setter leaves
                // untouched.
                Transform.MirrorH = Transform.MirrorV = false;
                OnChanged();
            }
        }

        [Browsable(false)]
        public Rect DestinationRect
        {
            get
            {
                if (!_DestinationRect.HasValue)
                    _DestinationRect = CalcDestinationRect();
                return _DestinationRect.Value;
            }
        }

        public double OriginalAspectRatio
        {
            get
            {
                // With no picture the ratio is 1, and a zero-height source gives 0 instead of
                // dividing by zero. Example: a 400 × 200 source yields 2.
                if (Image == null && ImageSource == null)
                    return 1.0;
                // ImageSource wins; otherwise the stored image is asked for a source at the
                // current size using display options.
                var imageSource = ImageSource ?? Image.GetImageSource(Transform.Size, ReportRenderOptions.Display);
                return imageSource.Height > 0 ? imageSource.Width / imageSource.Height : 0;
            }
        }

        public override bool NeedBorder
        {
            // The base border is kept only while the element has no picture at all.
            get { return base.NeedBorder && Image == null && ImageSource == null; }
        }

        [I18NName("Prop.Image", typeof(ImageElement))]
        [I18NDescription("Image", typeof(ImageElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public MemoryEfficientImage Image
        {
            get { return _Image; }
            set
            {
                if (value == _Image)
                    return;

                _Image = value;
                _ImageSource = null;
                _DestinationRect = null;
                OnChanged();
            }
        }

        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // Only a "Size" change affects the destination rectangle, because CalcDestinationRect
            // depends solely on Transform.Size.
            if (propertyName == "Size") _DestinationRect = null;
            base.OnChanged(propertyName);
        }

        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            if (Image == null && ImageSource == null)
                return;

            var imageSource = ImageSource ?? Image.GetImageSource(Transform.Size, renderOptions);
            // Vector drawings are mapped explicitly: the drawing's bounds are first translated to
            // the origin and then scaled to the DestinationRect size. Example: bounds (5, 5, 10,
            // 20) with a 30 × 30 target translate by (-5, -5) and scale by 3 and 1.5.
            if (imageSource is DrawingImage drawingImage)
            {
                var drawing = drawingImage.Drawing;
                var drawingBounds = drawing.Bounds;
                var matrix = Matrix.Identity;
                matrix.Translate(-drawingBounds.X, -drawingBounds.Y);
                matrix.Scale(DestinationRect.Width / drawingBounds.Width, DestinationRect.Height / drawingBounds.Height);

                // The transform wraps only this drawing and is popped right after, so later
                // drawing on dc is unaffected.
                dc.PushTransform(new MatrixTransform(matrix));
                dc.DrawDrawing(drawing);
                dc.Pop();
            }
            else
                dc.DrawImage(imageSource, DestinationRect);
        }

        private Rect CalcDestinationRect()
        {
            // The rectangle always starts at the origin; an element without a picture gets a
            // zero-size rectangle.
            if (Image == null && ImageSource == null)
                return new Rect();

            return new Rect(Transform.Size.AsMm);
        }

        /// <summary>
        /// Returns the largest rectangle with the given width/height ratio that fits inside rect,
        /// centred in it; with rotated set, the centring uses rect's swapped dimensions. Example:
        /// rect 100 × 50 with ratio 1 gives 2 &gt; 1, so the size is 50 × 50 at (25, 0); rotated,
        /// the origin becomes (0, 25).
        /// </summary>
        public static Rect AdjustRectangle(Rect rect, double aspectRatio, bool rotated = false)
        {
            var size = rect.Width / rect.Height > aspectRatio
                ? new Size(rect.Height * aspectRatio, rect.Height)
                : new Size(rect.Width, rect.Width / aspectRatio);

            return new Rect(rotated ? new Point((rect.Height - size.Width) / 2, (rect.Width - size.Height) / 2) : new Point((rect.Width - size.Width) / 2, (rect.Height - size.Height) / 2), size);
        }

        /// <summary>
        /// Clamps a trimming rectangle into the unit square, keeping right at least left and bottom
        /// at least top after clamping. Example: (-0.2, 0.1, 0.5, 2) has Right 0.3 and Bottom 2.1
        /// and becomes (0, 0.1, 0.3, 0.9).
        /// </summary>
        public static Rect ValidateTrimmingRect(Rect trimmingRect)
        {
            var left = Math.Max(0, Math.Min(1, trimmingRect.Left));
            var top = Math.Max(0, Math.Min(1, trimmingRect.Top));
            var right = Math.Min(1, Math.Max(Math.Max(0, Math.Min(1, trimmingRect.Left)), trimmingRect.Right));
            var bottom = Math.Min(1, Math.Max(Math.Max(0, Math.Min(1, trimmingRect.Top)), trimmingRect.Bottom));
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Maps fractional trimming edges onto srcRect. Example: src (10, 20, 100, 50) with trim
        /// (0.1, 0.2, 0.5, 0.5) gives (20, 30, 50, 25).
        /// </summary>
        public static Rect TrimRectangle(Rect srcRect, Rect trimmingRect)
        {
            var left = srcRect.Left + srcRect.Width * trimmingRect.Left;
            var top = srcRect.Top + srcRect.Height * trimmingRect.Top;
            var right = srcRect.Left + srcRect.Width * trimmingRect.Right;
            var bottom = srcRect.Top + srcRect.Height * trimmingRect.Bottom;
            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Reverses TrimRectangle after applying the mirroring, recovering the full rectangle whose
        /// trimmed part is destRect. With the numbers above, (20, 30, 50, 25) returns to (10, 20,
        /// 100, 50). A zero trimming width or height yields a zero size instead of dividing by
        /// zero.
        /// </summary>
        public static Rect UntrimRectangle(Rect destRect, Rect trimmingRect, bool mirrorH = false, bool mirrorV = false)
        {
            trimmingRect = MirrorTrimmingRectangle(trimmingRect, mirrorH, mirrorV);
            var width = trimmingRect.Width > 0 ? destRect.Width / trimmingRect.Width : 0;
            var height = trimmingRect.Height > 0 ? destRect.Height / trimmingRect.Height : 0;
            var left = destRect.X - (width * trimmingRect.X);
            var top = destRect.Y - (height * trimmingRect.Y);
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Flips the trimmed region inside the unit square. Horizontally X becomes 1 − Right, so
        /// (0.1, 0, 0.5, 1) becomes (0.4, 0, 0.5, 1); vertically Y becomes 1 − Bottom.
        /// </summary>
        public static Rect MirrorTrimmingRectangle(Rect trimmingRect, bool mirrorH, bool mirrorV)
        {
            if (mirrorH)
                trimmingRect = new Rect(1 - trimmingRect.Right, trimmingRect.Y, trimmingRect.Width, trimmingRect.Height);
            if (mirrorV)
                trimmingRect = new Rect(trimmingRect.X, 1 - trimmingRect.Bottom, trimmingRect.Width, trimmingRect.Height);
            return trimmingRect;
        }

        /// <summary>
        /// Moves ImageSourceType to the first editor position and hides Image from the property
        /// grid. ImageSourceType is kept only when the runtime type is exactly ImageElement.
        /// </summary>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors["ImageSourceType"].EditorProperties.Position = 1;
            propertyDescriptors.Remove("Image");
            if (GetType() != typeof(ImageElement))
                propertyDescriptors.Remove("ImageSourceType");
        }

        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            // Only the MemoryEfficientImage is persisted; an element holding just an ImageSource
            // writes no image node.
            if (Image != null)
            {
                node.PushNode("Image");
                // Assigning through the property stores the compressed image. If it is a different
                // instance, the setter also clears ImageSource and the cached rectangle and raises
                // a change.
                Image = ImageCompressor.GetCompressedImage(Image);
                node.WriteRawData(Image, Image.Name, true, (s, i) => i.SerializedImage.WriteToStream(s), true, Image.MD5, true, Image.Length);

                node.PopNode();
            }
        }

        public override bool Deserialize(IReadableNode node)
        {
            // The base class handles its nodes first; only nodes it rejects are checked here.
            if (base.Deserialize(node))
                return true;

            switch (node.Name)
            {
                case "MirrorHorizontal":
                    Transform.MirrorH = node.ReadBooleanElement();
                    return true;
                case "MirrorVertical":
                    Transform.MirrorV = node.ReadBooleanElement();
                    return true;
                case "RawImage":
                // Both node names load the image into the field directly, so no change
                // notification fires for each node.
                case "Image":
                    _Image = node.ReadRawData(e => MemoryEfficientImage.CreateInterned(e.GetSerializedObjectBuffer(), e.Name));
                    return true;
            }

            return false;
        }

        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);
            // Clearing before reading means a document without an image node leaves the element
            // empty instead of keeping an earlier picture.
            _Image = null;
        }

        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            // The cache is dropped and a single change is raised with an empty name once all nodes
            // are read, because Deserialize bypassed the setters.
            _DestinationRect = null;
            OnChanged("");
        }
    }
}
