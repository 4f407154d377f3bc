/*
 * Colors each defect by turning it into a grouping key and mapping that key to an index in a
 * configurable colour scheme. GetColor takes the key from the measurement UUID, from the
 * characteristic UUID, or from evaluating Formula through the report's system expression engine.
 * It then turns the key into an index, either by order of first appearance or by converting the
 * key to an integer. IndexMap keeps the first-appearance indices across calls, so a key keeps its
 * colour until Formula or GroupingMode change and the map is cleared. Settings are shown in the
 * property grid, raise Changed through the base class, and round-trip through XML nodes.
 */
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
    [System.ComponentModel.Browsable( true )]
    public class ColorSchemeDefectColorProvider : DefectColorProviderBase
    {
        public override string Name
        {
            get { return ResourceHelper.Get (typeof (ColorSchemeDefectColorProvider), "Name"); }
        }

        private string _Formula;
        private DefectGroupingMode _GroupingMode;
        private ColorSchemeIndexMode _IndexMode;
        /// <summary>
        /// Scheme starts as ColorScheme.Default, so a new provider can produce colours before
        /// anything is deserialized.
        /// </summary>
        private ColorScheme _Scheme = ColorScheme.Default;

        [Style( false )]
        [I18NName( "Prop.IndexMode", typeof (ColorSchemeDefectColorProvider) )]
        [I18NDescription( "IndexMode", typeof (ColorSchemeDefectColorProvider) )]
        [I18NCategory( "Appearance", typeof (WellKnownCategories) )]
        [EditorProperty( Position = 3 )]
        public ColorSchemeIndexMode IndexMode
        {
            get { return _IndexMode; }
            set
            {
                // Equal values return early, so Changed fires only on a real change.
                if (Equals( value, _IndexMode ))
                    return;
                _IndexMode = value;
                OnChanged( nameof(IndexMode) );
            }
        }

        [Style( false )]
        [I18NName( "Prop.Scheme", typeof (ColorSchemeDefectColorProvider) )]
        [I18NDescription( "Scheme", typeof (ColorSchemeDefectColorProvider) )]
        [I18NCategory( "Appearance", typeof (WellKnownCategories) )]
        [EditorProperty( Position = 1 )]
        public ColorScheme Scheme
        {
            get { return _Scheme; }
            set
            {
                if (Equals( value, _Scheme ))
                    return;
                _Scheme = value;
                OnChanged( nameof(Scheme) );
            }
        }

        [I18NName( "Prop.Formula", typeof (ColorSchemeDefectColorProvider) )]
        [I18NDescription( "Formula", typeof (ColorSchemeDefectColorProvider) )]
        [I18NCategory( "General", typeof (WellKnownCategories) )]
        [Style( false )]
        [EditorProperty( PresenterType = typeof (FormulaPropertyViewModel), Position = 3 )]
        [FormulaPropertyMetadata( SystemVarCollectionProviderLevel = SystemVarCollectionProviderLevel.Page )]
        public string Formula
        {
            get { return _Formula; }
            set
            {
                if (value == _Formula)
                    return;
                _Formula = value;
                // Keys from the old formula no longer match new ones, so the occurrence indices
                // are discarded and rebuilt by later GetColor calls.
                IndexMap.Clear();
                OnChanged( nameof(Formula) );
            }
        }

        [I18NName( "Prop.GroupingMode", typeof (ColorSchemeDefectColorProvider) )]
        [I18NDescription( "GroupingMode", typeof (ColorSchemeDefectColorProvider) )]
        [I18NCategory( "General", typeof (WellKnownCategories) )]
        [EditorProperty( RefreshEditorOnChange = true, Position = 2 )]
        [EnumPropertyMetadata( ResourceType = typeof (DefectGroupingMode) )]
        public DefectGroupingMode GroupingMode
        {
            get { return _GroupingMode; }
            set
            {
                if (Equals( value, _GroupingMode ))
                    return;
                _GroupingMode = value;
                // A different key source makes every stored key-to-index pairing meaningless, so
                // the map is reset.
                IndexMap.Clear();
                OnChanged( nameof(GroupingMode) );
            }
        }

        /// <summary>
        /// Maps each grouping key to the index it got on first occurrence. It is filled only in
        /// ByOccurence mode and is ignored by Equals, GetHashCode and serialization. It is cleared
        /// when Formula or GroupingMode change, but not when Scheme or IndexMode change.
        /// </summary>
        public SlimDictionary<object, int> IndexMap { get; } = new SlimDictionary<object, int>();

        /// <summary>
        /// Returns null when the expression is empty, when the parent has no page, report or system
        /// information, or when parsing or evaluation throws. Otherwise it returns whatever value
        /// the expression engine computes.
        /// </summary>
        internal static object Evaluate( string expression, DefectItem defect, Element parent )
        {
            if (string.IsNullOrEmpty( expression ))
                return null;

            object result;
            try
            {
                CompoundSystemVarCollection systemInfo = parent.Page?.Report?.SystemInformation;
                if (systemInfo == null)
                    return null;

                // The defect and its parent are passed as user data, so system variables in the
                // expression resolve against this defect; the output SystemVar is discarded.
                result = SystemExpressionEngine.ThreadInstance.ParseAndEval( systemInfo,
                                                                             new DefectSystemVarUserData (
                                                                                 defect, parent ),
                                                                             expression,
                                                                             out SystemVar _ );
            }
            catch (Exception e)
            {
                e.GetBaseException();
                result = null;
            }
            return result;
        }

        public override Color? GetColor( DefectItem defect, Element parent )
        {
            if (defect == null)
                throw new ArgumentNullException( nameof(defect) );
            if (parent == null)
                throw new ArgumentNullException( nameof(parent) );

            object objIndex;
            // Measurement and Characteristic group by UUID, while Property groups by the formula
            // result, so defects whose formula gives the same value share a colour. Any other enum
            // value throws.
            switch (GroupingMode)
            {
                case DefectGroupingMode.Measurement:
                    objIndex = defect.MeasurementUuid;
                    break;
                case DefectGroupingMode.Characteristic:
                    objIndex = defect.CharacteristicUuid;
                    break;
                case DefectGroupingMode.Property:
                    objIndex = Evaluate( Formula, defect, parent );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A missing key, such as from an empty formula or a failed evaluation, yields no
            // colour rather than the colour at index 0.
            if (objIndex == null)
                return null;

            int index = default(int);

            // Example: keys A, B, A, C give indices 0, 1, 0, 2, because a new key takes the
            // current map count as its index. Index modes other than the two handled leave the
            // index at 0.
            if (IndexMode == ColorSchemeIndexMode.ByOccurence)
            {
                if (!IndexMap.TryGetValue( objIndex, out index ))
                {
                    index = IndexMap.Count;
                    IndexMap[objIndex] = index;
                }
            }
            else if (IndexMode == ColorSchemeIndexMode.ByIndex)
                try
                {
                    // Convert.ToInt32 rounds fractional numbers to the nearest integer, with
                    // halves going to the even one, so 2.6 gives 3 and 2.5 gives 2; a numeric
                    // string such as "4" gives 4.
                    index = Convert.ToInt32( objIndex );
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException)
                {
                    // A key that cannot be parsed or converted to a number, such as a UUID, falls
                    // back to index 0; overflow is not caught here.
                    index = 0;
                }

            // The scheme decides how an index maps to a colour; if it returns no entry, the result
            // is null.
            return Scheme.GetColor( index )?.Color;
        }

        public override bool Equals( object obj )
        {
            var provider = obj as ColorSchemeDefectColorProvider;
            if (provider == null)
                return false;

            // Only the four settings are compared and IndexMap is ignored, so two providers with
            // the same settings are equal even after seeing different keys.
            return Equals( Formula, provider.Formula ) && Equals( Scheme, provider.Scheme ) &&
                   Equals( GroupingMode, provider.GroupingMode ) && Equals( IndexMode, provider.IndexMode );
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, with a null Formula counting as 0,
            // so equal providers hash alike.
            return (_Formula?.GetHashCode() ?? 0) ^ _Scheme.GetHashCode() ^ _GroupingMode.GetHashCode() ^
                   _IndexMode.GetHashCode();
        }

        public override void AdjustProperties( DescriptorCollection <PropertyDescriptor> propertyDescriptors )
        {
            base.AdjustProperties( propertyDescriptors );
            // Formula and IndexMode are shown only for Property grouping, though GetColor still
            // applies IndexMode in every grouping mode.
            propertyDescriptors["Formula"].IsVisible = GroupingMode == DefectGroupingMode.Property;
            propertyDescriptors["IndexMode"].IsVisible = GroupingMode == DefectGroupingMode.Property;
        }

        public override void Serialize( IWritableNode node )
        {
            node.WriteStringElement( "Formula", Formula );

            // Scheme writes into its own child node, so its elements stay apart from the
            // provider's own elements.
            node.PushNode( "Scheme" );
            Scheme.Serialize( node );
            node.PopNode();

            node.WriteEnumElement( "GroupingMode", GroupingMode );
            node.WriteEnumElement( "IndexMode", IndexMode );
        }

        /// <summary>
        /// Handles one child node at a time by its name, returning true when it consumed the node
        /// and false for names it does not know.
        /// </summary>
        public override bool Deserialize( IReadableNode node )
        {
            switch (node.Name)
            {
                case "Formula":
                    // Formula is set on the field directly, so unlike the other cases no Changed
                    // event fires and IndexMap is not cleared.
                    _Formula = node.ReadStringElement();
                    return true;
                    
                case "Scheme":
                    Scheme = ColorScheme.Deserialize( node, true );
                    return true;

                case "GroupingMode":
                    GroupingMode = node.ReadEnumElement <DefectGroupingMode>();
                    return true;
                    
                case "IndexMode":
                    IndexMode = node.ReadEnumElement <ColorSchemeIndexMode>();
                    return true;

                default:
                    return false;
            }
        }
    }
}
