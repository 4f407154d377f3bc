/*
 * Holds an element's placement (location, size, mirror flags, rotation, shear and zoom) and turns
 * it into one frozen WPF transform, an XML node tree and property-grid entries. Rotation, shear
 * and zoom live in an optional ExtendedTransform that is created on first non-neutral write and
 * dropped again when every value returns to neutral, so a null reference means identity. Each
 * public setter ignores changes within a tolerance, stores the value and then notifies the owning
 * element by property name. The AllowedTransforms flags decide which values Assign copies and
 * which rows AdjustProperties leaves visible in the editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Math;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    [EditorProperty(EntryType = EditorPropertyEntryType.Group)]
    public sealed partial class ElementTransform : IPropertyAdjust
    {
        #region Private helper classes

        /// <summary>
        /// Bit flags so both mirror directions fit in one field: horizontal alone is 1, vertical
        /// alone is 2, both together are 3.
        /// </summary>
        [Flags]
        private enum MirrorTransform : byte
        {
            None = 0,

            MirrorH = 1,

            MirrorV = 2
        }

        /// <summary>
        /// Rotation, shear and zoom, kept apart from the always-present location and size so that
        /// an untransformed element carries no extra object.
        /// </summary>
        private class ExtendedTransform
        {
            public double RotationAngle;

            public double ShearX;

            public double ShearY;

            /// <summary>
            /// True when zoom is within 1e-12 of 1 and shear and rotation are within
            /// ValueChangeEpsilon of 0; Check4EmptyExtendedTransform and ToMatrix use this to treat
            /// the object as identity.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return 
                        ZoomX.IsEqualTo(1.0, 1e-12) && ZoomY.IsEqualTo(1.0, 1e-12) &&
                        ShearX.IsEqualTo(0.0, ValueChangeEpsilon) && ShearY.IsEqualTo(0.0, ValueChangeEpsilon) &&
                        RotationAngle.IsEqualTo(0.0, ValueChangeEpsilon);
                }
            }

            public double ZoomX = 1.0;

            public double ZoomY = 1.0;

            /// <summary>
            /// Field-by-field copy, used by the copy constructor so two transforms never share one
            /// mutable extended part.
            /// </summary>
            public ExtendedTransform Clone()
            {
                return new ExtendedTransform
                {
                    ShearX = ShearX,
                    ShearY = ShearY,
                    ZoomX = ZoomX,
                    ZoomY = ZoomY,
                    RotationAngle = RotationAngle
                };
            }
        }

        #endregion

        /// <summary>
        /// Null means no rotation, shear or zoom; the getters then report 0, 0 and (1, 1).
        /// </summary>
        private ExtendedTransform _ExtendedTransform;

        private UnitPoint _Location;

        private MirrorTransform _Mirror = MirrorTransform.None;

        private UnitSize _Size;

        /// <summary>
        /// May be null, for example after the parameterless or copy constructor, so every change
        /// notification uses a null-conditional call.
        /// </summary>
        private readonly Element _Owner;

        public ElementTransform()
        {
            AllowedTransforms = AllowedTransformation.All;
        }

        /// <summary>
        /// Copies size, location, mirror flags and a clone of the extended part, but not the owner,
        /// and allows all transformations whatever the source allowed.
        /// </summary>
        public ElementTransform(ElementTransform transform)
        {
            AllowedTransforms = AllowedTransformation.All;

            _Size = transform._Size;
            _Location = transform._Location;
            _Mirror = transform._Mirror;
            if (transform._ExtendedTransform != null)
                _ExtendedTransform = transform._ExtendedTransform.Clone();
        }

        public ElementTransform(Element parent, AllowedTransformation allowedTransformations)
        {
            _Owner = parent;
            AllowedTransforms = allowedTransformations;
        }

        public ElementTransform(Element parent, AllowedTransformation allowedTransformations, UnitSize initialSize)
        {
            _Owner = parent;
            _Size = initialSize;
            AllowedTransforms = allowedTransformations;
        }

        [Browsable(false)]
        public AllowedTransformation AllowedTransforms { get; }

        [I18NName("Prop.Location", typeof(ElementTransform))]
        [I18NDescription("Location", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [EditorProperty(Position = 10)]
        public UnitPoint Location
        {
            get
            {
                return _Location;
            }
            set
            {
                // Compared in millimetres within ValueChangeEpsilon, so a value that differs only
                // in unit but lands on the same position is neither stored nor reported.
                if (value.AsMm.X.IsEqualTo(_Location.AsMm.X, ValueChangeEpsilon) &&
                    value.AsMm.Y.IsEqualTo(_Location.AsMm.Y, ValueChangeEpsilon))
                    return;

                _Location = value;
                _Owner?.TransformChanged("Location");
            }
        }

        [I18NName("Prop.MirrorH", typeof(ElementTransform))]
        [I18NDescription("MirrorH", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [CompositeEditorProperty(new[] {"MirrorH", "MirrorV"}, PresenterType = typeof(EnumPropertyViewModel), Position = 14, EntryType = EditorPropertyEntryType.Single)]
        [EditorProperty]
        [EnumPropertyMetadata(ResourceType = typeof(ElementTransform), ColumnCount = 2)]
        public bool MirrorH
        {
            get
            {
                return (_Mirror & MirrorTransform.MirrorH) == MirrorTransform.MirrorH;
            }
            set
            {
                // Returning early keeps the owner from being notified when the flag already has
                // the requested state.
                if (value == MirrorH)
                    return;

                // Sets or clears only the horizontal bit; with both set (3), clearing MirrorH
                // leaves 2.
                if (value)
                    _Mirror |= MirrorTransform.MirrorH;
                else
                    _Mirror &= ~MirrorTransform.MirrorH;

                _Owner?.TransformChanged("MirrorH");
            }
        }

        [I18NName("Prop.MirrorV", typeof(ElementTransform))]
        [I18NDescription("MirrorV", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [EditorProperty]
        [EnumPropertyMetadata(ResourceType = typeof(ElementTransform))]
        public bool MirrorV
        {
            get
            {
                return (_Mirror & MirrorTransform.MirrorV) == MirrorTransform.MirrorV;
            }
            set
            {
                if (value == MirrorV)
                    return;

                if (value)
                    _Mirror |= MirrorTransform.MirrorV;
                else
                    _Mirror &= ~MirrorTransform.MirrorV;

                _Owner?.TransformChanged("MirrorV");
            }
        }

        [Style(false)]
        [I18NName("Prop.RotationAngle", typeof(ElementTransform))]
        [I18NDescription("RotationAngle", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [EditorProperty(Position = 13)]
        [DefaultValue(0)]
        [NumericPropertyMetadata(Format = "0 °", Default = 0, MinValue=-1, MaxValue = 360, ResourceType = typeof(ElementTransform))]
        public double RotationAngle
        {
            get
            {
                if (_ExtendedTransform != null)
                    return _ExtendedTransform.RotationAngle;

                return 0;
            }
            set
            {
                // The angle is normalised before comparing, so the comparison and the stored value
                // both use the adjusted form.
                value = Angle.AdjustAngle(value);
                if (value.IsEqualTo(RotationAngle, ValueChangeEpsilon))
                    return;

                // The extended part is created lazily on the first real change and may be
                // discarded again right after by Check4EmptyExtendedTransform.
                if (_ExtendedTransform == null)
                    _ExtendedTransform = new ExtendedTransform();

                _ExtendedTransform.RotationAngle = value;

                // If this write returned everything to neutral, the extended part is dropped so
                // the getters fall back to their defaults.
                Check4EmptyExtendedTransform();
                _Owner?.TransformChanged("RotationAngle");
            }
        }

        [I18NName("Prop.ShearX", typeof(ElementTransform))]
        [I18NDescription("ShearX", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [CompositeEditorProperty(new[] { "ShearX", "ShearY" }, PresenterType = typeof(NumericValueListPropertyViewModel), Position = 12, EntryType = EditorPropertyEntryType.Single)]
        [EditorProperty]
        [NumericPropertyMetadata(ColumnCount = 2, ResourceType = typeof (ElementTransform))]
        public double ShearX
        {
            get
            {
                if (_ExtendedTransform != null)
                    return _ExtendedTransform.ShearX;

                return 0;
            }
            set
            {
                // Shear is kept in degrees here; ToMatrix converts it to radians when building the
                // matrix.
                if (value.IsEqualTo(ShearX, ValueChangeEpsilon))
                    return;

                if (_ExtendedTransform == null)
                    _ExtendedTransform = new ExtendedTransform();

                _ExtendedTransform.ShearX = value;

                Check4EmptyExtendedTransform();
                _Owner?.TransformChanged("ShearX");
            }
        }

        [I18NName("Prop.ShearY", typeof(ElementTransform))]
        [I18NDescription("ShearY", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [EditorProperty]
        public double ShearY
        {
            get
            {
                if (_ExtendedTransform != null)
                    return _ExtendedTransform.ShearY;

                return 0;
            }
            set
            {
                if (value.IsEqualTo(ShearY, ValueChangeEpsilon))
                    return;

                if (_ExtendedTransform == null)
                    _ExtendedTransform = new ExtendedTransform();

                _ExtendedTransform.ShearY = value;

                Check4EmptyExtendedTransform();
                _Owner?.TransformChanged("ShearY");
            }
        }

        [I18NName("Prop.Size", typeof(ElementTransform))]
        [I18NDescription("Size", typeof(ElementTransform))]
        [I18NCategory("Layout", typeof(WellKnownCategories))]
        [EditorProperty(Position = 11)]
        public UnitSize Size
        {
            get
            {
                return _Size;
            }
            set
            {
                // Negative components are clamped to zero and the whole size is rebuilt in
                // millimetres, so a width of -5 mm with height 10 mm becomes 0 by 10 mm.
                if (value.AsMm.Height < 0 || value.AsMm.Width < 0)
                    value = new UnitSize(Math.Max(value.AsMm.Width, 0), Math.Max(value.AsMm.Height, 0), PageUnit.Mm);

                // Same millimetre tolerance check as Location: an equal size in another unit is
                // not stored and raises no notification.
                if (value.AsMm.Width.IsEqualTo(_Size.AsMm.Width, ValueChangeEpsilon) &&
                    value.AsMm.Height.IsEqualTo(_Size.AsMm.Height, ValueChangeEpsilon))
                    return;

                _Size = value;
                _Owner?.TransformChanged("Size");
            }
        }

        /// <summary>
        /// Not shown in the property grid (AdjustProperties removes it) and serialized as ScalingX
        /// and ScalingY.
        /// </summary>
        public Point Zoom
        {
            get
            {
                if (_ExtendedTransform == null)
                    return new Point(1, 1);

                return new Point(_ExtendedTransform.ZoomX, _ExtendedTransform.ZoomY);
            }
            set
            {
                // Zoom uses the tighter 1e-12 tolerance, matching ExtendedTransform.IsEmpty,
                // rather than ValueChangeEpsilon.
                if (value.X.IsEqualTo(Zoom.X, 1e-12) && value.Y.IsEqualTo(Zoom.Y, 1e-12))
                    return;

                if (_ExtendedTransform == null)
                    _ExtendedTransform = new ExtendedTransform();

                _ExtendedTransform.ZoomX = value.X;
                _ExtendedTransform.ZoomY = value.Y;

                Check4EmptyExtendedTransform();
                _Owner?.TransformChanged("Zoom");
            }
        }

        /// <summary>
        /// Negates X, reflecting across the vertical axis; ToMatrix wraps it in translations so the
        /// reflection happens about a chosen centre.
        /// </summary>
        public static readonly Matrix MirrorXMatrix = new Matrix(-1, 0, 0, 1, 0, 0);

        public static readonly Matrix MirrorYMatrix = new Matrix(1, 0, 0, -1, 0, 0);

        /// <summary>
        /// Shared tolerance for deciding whether a location, size, rotation or shear value has
        /// really changed.
        /// </summary>
        public static readonly double ValueChangeEpsilon = 0.00001;

        /// <summary>
        /// Writes the backing fields directly, so no owner notification is raised and no
        /// empty-check runs. With respectAllowedTransform set, each group is copied only if this
        /// instance allows it; zoom is copied whenever the source has an extended part. When the
        /// source has no extended part, this instance keeps its own rotation, shear and zoom.
        /// </summary>
        public void Assign(ElementTransform other, bool respectAllowedTransform = true)
        {
            if (!respectAllowedTransform || IsTransformEnabled(AllowedTransformation.Location))
                _Location = other.Location;
            if (!respectAllowedTransform || IsTransformEnabled(AllowedTransformation.Size))
                _Size = other.Size;
            if (!respectAllowedTransform || IsTransformEnabled(AllowedTransformation.Mirror))
                _Mirror = other._Mirror;
            if (other._ExtendedTransform != null)
            {
                if (_ExtendedTransform == null)
                    _ExtendedTransform = new ExtendedTransform();
                if (!respectAllowedTransform || IsTransformEnabled(AllowedTransformation.Rotation))
                    _ExtendedTransform.RotationAngle = other._ExtendedTransform.RotationAngle;
                if (!respectAllowedTransform || IsTransformEnabled(AllowedTransformation.Shear))
                {
                    _ExtendedTransform.ShearX = other._ExtendedTransform.ShearX;
                    _ExtendedTransform.ShearY = other._ExtendedTransform.ShearY;
                }
                _ExtendedTransform.ZoomX = other._ExtendedTransform.ZoomX;
                _ExtendedTransform.ZoomY = other._ExtendedTransform.ZoomY;
            }
        }

        /// <summary>
        /// Keeps the invariant that a non-null extended part always holds at least one non-neutral
        /// value.
        /// </summary>
        private void Check4EmptyExtendedTransform()
        {
            if (_ExtendedTransform != null && _ExtendedTransform.IsEmpty)
                _ExtendedTransform = null;
        }

        /// <summary>
        /// Mirror flags and the extended part are reset first, so anything missing from the node
        /// stays neutral; size and location keep their current values if their nodes are absent.
        /// Unknown node names are ignored.
        /// </summary>
        public void Deserialize(IReadableNode rootNode)
        {
            _Mirror = MirrorTransform.None;
            _ExtendedTransform = null;

            foreach (var node in rootNode.ReadNodes())
            {
                switch (node.Name)
                {
                    // Both the short names written by Serialize and the long names are accepted.
                    case "R":
                    case "RotationAngle":
                        if (_ExtendedTransform == null)
                            _ExtendedTransform = new ExtendedTransform();
                        _ExtendedTransform.RotationAngle = node.ReadDoubleElement();
                        break;
                    case "ShearX":
                        if (_ExtendedTransform == null)
                            _ExtendedTransform = new ExtendedTransform();
                        _ExtendedTransform.ShearX = node.ReadDoubleElement();
                        break;
                    case "ShearY":
                        if (_ExtendedTransform == null)
                            _ExtendedTransform = new ExtendedTransform();
                        _ExtendedTransform.ShearY = node.ReadDoubleElement();
                        break;
                    case "S":
                    case "Size":
                        _Size = node.ReadSerializableElement<UnitSize>();
                        break;
                    case "L":
                    case "Location":
                        _Location = node.ReadSerializableElement<UnitPoint>();
                        break;
                    // Goes through the MirrorH and MirrorV setters rather than the field, so the
                    // owner is notified when a flag actually changes.
                    case "MirrorH":
                        MirrorH = node.ReadBooleanElement();
                        break;
                    case "MirrorV":
                        MirrorV = node.ReadBooleanElement();
                        break;
                    // The stored names ScalingX and ScalingY map onto the zoom factors.
                    case "ScalingX":
                        if (_ExtendedTransform == null)
                            _ExtendedTransform = new ExtendedTransform();
                        _ExtendedTransform.ZoomX = node.ReadDoubleElement();
                        break;
                    case "ScalingY":
                        if (_ExtendedTransform == null)
                            _ExtendedTransform = new ExtendedTransform();
                        _ExtendedTransform.ZoomY = node.ReadDoubleElement();
                        break;
                }
            }

            // Values read as neutral, such as a rotation of 0, would otherwise leave an empty
            // extended part behind.
            Check4EmptyExtendedTransform();
        }

        /// <summary>
        /// Every bit of the argument must be allowed; passing a combination of flags returns true
        /// only if all of them are enabled.
        /// </summary>
        public bool IsTransformEnabled(AllowedTransformation transform)
        {
            return (AllowedTransforms & transform) == transform;
        }

        /// <summary>
        /// Size and location are always written under short names; the other values appear only
        /// when they differ from neutral, which keeps default transforms small and matches the
        /// fallbacks in Deserialize.
        /// </summary>
        public void Serialize(IWritableNode node)
        {
            node.WriteSerializableElement("S", _Size);
            node.WriteSerializableElement("L", _Location);

            if (!RotationAngle.IsEqualTo(0.0, 1e-12))
                node.WriteDoubleElement("R", RotationAngle);
            if (!ShearX.IsEqualTo(0.0, 1e-12))
                node.WriteDoubleElement("ShearX", ShearX);
            if (!ShearY.IsEqualTo(0.0, 1e-12))
                node.WriteDoubleElement("ShearY", ShearY);
            if (MirrorH)
                node.WriteBooleanElement("MirrorH", MirrorH);
            if (MirrorV)
                node.WriteBooleanElement("MirrorV", MirrorV);
            // Both scaling components are written together even if only one differs from 1, so a
            // reader always finds the pair.
            if (!Zoom.X.IsEqualTo(1.0, 1e-12) || !Zoom.Y.IsEqualTo(1.0, 1e-12))
            {
                node.WriteDoubleElement("ScalingX", Zoom.X);
                node.WriteDoubleElement("ScalingY", Zoom.Y);
            }
        }

        /// <summary>
        /// WPF Matrix appends each operation, so the steps below run in this order: mirror about
        /// the centre, zoom about the location, shear about the centre, rotate about the centre,
        /// then move by the location. Mirroring can be skipped with applyMirror. The result is
        /// frozen so it can be shared across threads.
        /// </summary>
        public Transform ToMatrix(Point centerPoint, bool applyMirror = true)
        {
            var matrix = Matrix.Identity;

            if (applyMirror)
            {
                // Each mirror is done by moving the centre to the origin, reflecting, and moving
                // back; with both flags set the two reflections combine into a point reflection
                // through the centre.
                if (MirrorH)
                {
                    matrix.Translate(-centerPoint.X, -centerPoint.Y);
                    matrix *= MirrorXMatrix;
                    matrix.Translate(centerPoint.X, centerPoint.Y);
                }
                if (MirrorV)
                {
                    matrix.Translate(-centerPoint.X, -centerPoint.Y);
                    matrix *= MirrorYMatrix;
                    matrix.Translate(centerPoint.X, centerPoint.Y);
                }
            }

            // Rotation, shear and zoom are applied only when the extended part holds a non-neutral
            // value, so a plain element gets mirror and translation only.
            if (_ExtendedTransform != null && !_ExtendedTransform.IsEmpty)
            {
                // Zoom is scaled about the element's location in millimetres, not about
                // centerPoint as shear and rotation are.
                matrix.Translate(-Location.AsMm.X, -Location.AsMm.Y);
                matrix.Scale(_ExtendedTransform.ZoomX, _ExtendedTransform.ZoomY);
                matrix.Translate(Location.AsMm.X, Location.AsMm.Y);

                // Degrees are converted to radians and negated, and that value is used directly as
                // the shear factor; a ShearX of 45 gives about -0.785.
                var realShearX = -_ExtendedTransform.ShearX * Math.PI / 180;
                var realShearY = -_ExtendedTransform.ShearY * Math.PI / 180;
                realShearY = AvoidShearSingularity(realShearX, realShearY);

                matrix.Translate(-centerPoint.X, -centerPoint.Y);
                // The first matrix maps (x, y) to (x + realShearX·y, y) and the second maps (x, y)
                // to (x, y + realShearY·x), applied in that order.
                matrix *= new Matrix(1, 0, realShearX, 1, 0, 0);
                matrix *= new Matrix(1, realShearY, 0, 1, 0, 0);
                matrix.Translate(centerPoint.X, centerPoint.Y);
                // RotateAt takes degrees, so the rotation angle is passed unconverted.
                matrix.RotateAt(RotationAngle, centerPoint.X, centerPoint.Y);
            }

            // The final translation places the element's local origin at its location, so location
            // must not be part of any earlier step.
            matrix.Translate(Location.AsMm.X, Location.AsMm.Y);

            var result = new MatrixTransform(matrix);
            result.Freeze();

            return result;
        }

        /// <summary>
        /// If the product of the two shear factors is within 1e-6 of 1, shearY is moved by 1e-6;
        /// for example 2 and 0.5 give a product of 1, so 0.5 becomes 0.500001. Other inputs are
        /// returned unchanged.
        /// </summary>
        public static double AvoidShearSingularity(double shearX, double shearY)
        {
            if ((shearX*shearY).IsEqualTo(1, 0.000001))
                shearY += 0.000001;
            return shearY;
        }

        /// <summary>
        /// Called by the property grid to relabel and prune the descriptors this type produces.
        /// </summary>
        public void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            // The composite Shear and Mirror rows are named after their first member, so their
            // group entries are found by that name and given shared labels.
            propertyDescriptors.With(PropertyDescriptor.GroupName("ShearX"), p =>
            {
                p.Name = ResourceHelper.Get<ElementTransform>("Prop.Shear");
                p.Description = ResourceHelper.Get<ElementTransform>("Shear");
            });

            propertyDescriptors.With(PropertyDescriptor.GroupName("MirrorH"), p =>
            {
                p.Name = ResourceHelper.Get<ElementTransform>("Prop.Mirror");
                p.Description = ResourceHelper.Get<ElementTransform>("Mirror");
            });

            if (!IsTransformEnabled(AllowedTransformation.Size))
            {
                propertyDescriptors.Remove(nameof(Size));
            }

            if (!IsTransformEnabled(AllowedTransformation.Location))
            {
                propertyDescriptors.Remove(nameof(Location));
            }

            if (!IsTransformEnabled(AllowedTransformation.Rotation))
            {
                propertyDescriptors.Remove(nameof(RotationAngle));
            }

            // For composite values the group entry and both member entries are removed, so no
            // empty group row is left.
            if (!IsTransformEnabled(AllowedTransformation.Shear))
            {
                propertyDescriptors.Remove(PropertyDescriptor.GroupName(nameof(ShearX)));
                propertyDescriptors.Remove(nameof(ShearX));
                propertyDescriptors.Remove(nameof(ShearY));
            }

            if (!IsTransformEnabled(AllowedTransformation.Mirror))
            {
                propertyDescriptors.Remove(PropertyDescriptor.GroupName(nameof(MirrorH)));
                propertyDescriptors.Remove(nameof(MirrorH));
                propertyDescriptors.Remove(nameof(MirrorV));
            }

            // Zoom is always hidden; it can only be changed in code or through deserialization.
            propertyDescriptors.Remove(nameof(Zoom));
        }
    }

    /// <summary>
    /// Lets the transform appear as an expandable row in a property grid.
    /// </summary>
    public class ElementTransformConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Returns an empty string so the collapsed row shows no summary text, while other
            // conversions fall through to the base expandable behaviour.
            if (destinationType == typeof(string) && value is ElementTransform)
                return string.Empty;

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
