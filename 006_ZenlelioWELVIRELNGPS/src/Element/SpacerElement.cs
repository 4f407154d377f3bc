/*
 * Models an invisible spacer that fills leftover room among its siblings in a laid-out parent
 * container, along either a horizontal or a vertical axis. When the spacer is expanding,
 * CalculateElementPathAndBounds ignores the size it is given and asks GetElementSize, which splits
 * the parent's free layout space evenly across every expanding spacer of the same orientation.
 * Orientation and ExpandType are the only state it adds, and both are written to and read back
 * from XML.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element;

[Icon(typeof(SpacerElement))]
[ToolboxVisible(false)]
[I18NTooltip("Tooltip", typeof(SpacerElement))]
[I18NDescription("Description", typeof(SpacerElement))]
public class SpacerElement : Element
{
    #region Fields

    private Orientation _Orientation;
    private ExpandType _ExpandType = ExpandType.Expanding;

    #endregion

    #region Constructor

    /// <summary>
    /// Starts at zero size and permits no transformation, so its extent comes only from
    /// GetElementSize or its transform.
    /// </summary>
    public SpacerElement() : base(UnitSize.Zero, AllowedTransformation.None)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Reads as false and ignores writes, so a spacer can never be pinned.
    /// </summary>
    [Browsable(false)]
    public override bool Pinned
    {
        get { return false; }
        set { }
    }

    #endregion

    #region API Properties

    public Orientation Orientation
    {
        get { return _Orientation; }
        set { Set(ref _Orientation, value, "Orientation"); }
    }

    public ExpandType ExpandType
    {
        get { return _ExpandType; }
        set { Set(ref _ExpandType, value, "ExpandType"); }
    }

    #endregion

    #region Methods

    public static SpacerElement Create(Orientation orientation, ExpandType expandType)
    {
        // Assigns the fields directly instead of going through the property setters, so Set is not
        // called while the object is built.
        return new SpacerElement { _Orientation = orientation, _ExpandType = expandType };
    }

    #endregion

    #region Xml Serialization

    public override void Serialize(IWritableNode node)
    {
        base.Serialize(node);
        node.WriteEnumElement("Orientation", Orientation);
        node.WriteEnumElement("ExpandType", ExpandType);
    }

    /// <summary>
    /// The base class reads its own child nodes first; only names it does not handle reach the
    /// switch, and any other unknown name returns false.
    /// </summary>
    public override bool Deserialize(IReadableNode node)
    {
        if (base.Deserialize(node))
        {
            return true;
        }

        switch (node.Name)
        {
            case "Orientation":
                _Orientation = node.ReadEnumElement<Orientation>();
                return true;
            case "ExpandType":
                _ExpandType = node.ReadEnumElement<ExpandType>();
                return true;
            default:
                return false;
        }
    }

    #endregion

    #region Modification Helper

    protected override ModificationHelper InitializeModificationHelper()
    {
        return new NullModificationHelper(this);
    }

    #endregion

    protected override void CalculateElementPathAndBounds(UnitSize size, out System.Windows.Media.Geometry path, out Rect bounds)
    {
        if (ExpandType == ExpandType.Expanding)
        {
            size = GetElementSize();
        }

        base.CalculateElementPathAndBounds(size, out path, out bounds);
    }

    protected UnitSize GetElementSize()
    {
        // Falls back to the transform size for fixed spacers and for spacers with no parent or a
        // parent without a layout.
        if (ExpandType != ExpandType.Expanding || ParentContainer == null || !ParentContainer.HasLayout)
        {
            return Transform.Size;
        }

        UnitSize allSpacersSize = UnitSize.Zero;

        int spacersCount = 0;
        // Counts the expanding spacers of this orientation and adds up, in millimetres, the widths
        // and heights of all other children.
        foreach (Element element in ParentContainer.Children)
        {
            if (element is SpacerElement spacer && spacer.Orientation == Orientation && spacer.ExpandType == ExpandType.Expanding)
            {
                spacersCount++;
            }
            else
            {
                var elementBounds = element.GetBounds(BoundsReference.Parent);
                allSpacersSize = new UnitSize((Vector)allSpacersSize.AsMm + (Vector)elementBounds.Size, Zenlelio.WELVIREL.Globals.PageUnit.Mm);
            }
        }

        UnitSize parentSize;
        if (ParentContainer.Layout != null)
        {
            // Free space is the layout rectangle minus the summed sizes, clamped at zero, so
            // overfull content cannot give negative sizes.
            var layoutRect = ParentContainer.Layout.LayoutRect.AsMm;
            parentSize = new UnitSize(Math.Max(0d, layoutRect.Width - allSpacersSize.AsMm.Width), Math.Max(0d, layoutRect.Height - allSpacersSize.AsMm.Height), Zenlelio.WELVIREL.Globals.PageUnit.Mm);
        }
        else
        {
            // Without a Layout object, the whole calculated layout rectangle is used and nothing
            // is subtracted.
            parentSize = new UnitSize(Zenlelio.WELVIREL.NGPS.Layout.Layout.CalculateLayoutRect(ParentContainer).Size, Zenlelio.WELVIREL.Globals.PageUnit.Mm);
        }

        // For example, a 100 mm wide layout with 40 mm of other children and two horizontal
        // expanding spacers gives each spacer 30 mm width and the parent's full height.
        switch (Orientation)
        {
            case Orientation.Horizontal:
                if (parentSize.Width > UnitValue.Zero)
                {
                    return new UnitSize(parentSize.Width / (double)spacersCount, ParentContainer.Transform.Size.Height);
                }

                break;
            case Orientation.Vertical:
                if (parentSize.Height > UnitValue.Zero)
                {
                    return new UnitSize(ParentContainer.Transform.Size.Width, parentSize.Height / (double)spacersCount);
                }

                break;
        }

        // A zero or negative free extent on the spacer's axis makes it collapse to zero size.
        return UnitSize.Zero;
    }
}
