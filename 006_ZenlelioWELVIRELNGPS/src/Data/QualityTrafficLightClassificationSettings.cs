/*
 * Holds the editable settings that decide how a quality traffic light classifies measurements: the
 * classification type, the color scheme, which tolerance limit kinds are checked, and the percent
 * thresholds for ranges and light switching. Each public setter stores a value only when it
 * differs from the stored one and then raises Changed. Several getters derive their result from
 * other settings, so Colors and the two nested classification settings depend on
 * ClassificationType. Serialize writes only the elements that the current type and switching
 * behaviour use, and Deserialize reads them back one element at a time after BeginDeserialization
 * has restored the default thresholds. AdjustProperties shapes the property editor from the same
 * state, and Equals compares only the settings that the current type and behaviour make relevant.
 */
using System;
using System.Collections.Generic;
using Common;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data
{
    /// <summary>
    /// Settings of the QualityTrafficLight
    /// </summary>
    [EditorProperty( EntryType = EditorPropertyEntryType.Object )]
    public class QualityTrafficLightClassificationSettings : IExtendedSerializable, IPropertyAdjust
    {
        /// <summary>
        /// Defaults for the tolerance usage range thresholds, which the editor format shows as
        /// percentages. Yellow starts at 100 and red at 200, which keeps the rule the setters
        /// enforce: yellow is never above red.
        /// </summary>
        private const double DefaultRedRangeToleranceUsageThreshold = 200;
        private const double DefaultYellowRangeToleranceUsageThreshold = 100;
        /// <summary>
        /// Defaults for the light thresholds used with PercentOOT switching. Yellow at 2 and red at
        /// 5 keep the same yellow-below-red ordering as the range pair.
        /// </summary>
        private const double DefaultRedLightThreshold = 5;
        private const double DefaultYellowLightThreshold = 2;

        /// <summary>
        /// The constructor, the ClassificationType reset, Deserialize and BeginDeserialization
        /// write these backing fields directly, so they skip the clamping in the public setters. Of
        /// these writes, only the ClassificationType reset is followed by a Changed event.
        /// </summary>
        private QualityTrafficLightClassificationType _ClassificationType;
        private QualityTrafficLightColors _Colors;
        private double _YellowRangeThreshold = DefaultYellowRangeToleranceUsageThreshold;
        private double _RedRangeThreshold = DefaultRedRangeToleranceUsageThreshold;
        private QualityTrafficLightSwitchingBehaviour _TrafficLightSwitchingBehaviour;
        private double _YellowLightThreshold = DefaultYellowLightThreshold;
        private double _RedLightThreshold = DefaultRedLightThreshold;
        /// <summary>
        /// These flags are fixed at construction or by Deserialize and have no public setter. The
        /// first one is serialized under the element name AllowCustomToleranceUsageClassification,
        /// so its field name and its stored name differ.
        /// </summary>
        private bool _AllowFreeClassification;
        private bool _AllowCustomTrafficLightSwitch;
        /// <summary>
        /// Tolerance and warning checks start enabled, and control and scrap checks start disabled.
        /// BeginDeserialization leaves all four as they are, and Serialize writes them only for
        /// ToleranceLimits, so for other types a deserialized object keeps these values.
        /// </summary>
        private bool _CheckToleranceLimits = true;
        private bool _CheckWarningLimits = true;
        private bool _CheckControlLimits;
        private bool _CheckScrapLimits;
        /// <summary>
        /// Their property getters create these lazily, and only while Colors is FreeClassification
        /// and the type matches. Otherwise they stay null until they are read in that state or
        /// deserialized.
        /// </summary>
        private ToleranceUsageClassificationSettings _ToleranceUsageClassificationSettings;
        private ToleranceExceedanceClassificationSettings _ToleranceExceedanceClassificationSettings;

        /// <summary>
        /// Leaves ClassificationType at its enum default value, both allow flags false and every
        /// threshold at its default. The static Default instance is built with this constructor.
        /// </summary>
        public QualityTrafficLightClassificationSettings()
        {
        }

        /// <summary>
        /// The constructor for the classification settings
        /// </summary>
        /// <param name="allowFreeClassification">True if the free classification is allowed</param>
        /// <param name="allowCustomTrafficLightSwitch">True if a custom traffic light switch is allowed</param>
        public QualityTrafficLightClassificationSettings( bool allowFreeClassification, bool allowCustomTrafficLightSwitch )
        {
            // When free classification is allowed, the type starts at ToleranceLimits; otherwise
            // it keeps the enum default. The fields are set directly, so construction raises no
            // Changed event.
            if ( allowFreeClassification )
            {
                _ClassificationType = QualityTrafficLightClassificationType.ToleranceLimits;
            }

            _AllowFreeClassification = allowFreeClassification;
            _AllowCustomTrafficLightSwitch = allowCustomTrafficLightSwitch;
        }

        /// <summary>
        /// Each public setter raises this when its input differs from the stored value, so
        /// ConvertTo62, which works through those setters, raises it too. Deserialize and
        /// BeginDeserialization raise nothing.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Indicates the type of classification
        /// </summary>
        [I18NName( "Prop.ClassificationType", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "ClassificationType", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty( RefreshEditorOnChange = true )]
        [EnumPropertyMetadata( ResourceType = typeof( QualityTrafficLightClassificationType ) )]
        public QualityTrafficLightClassificationType ClassificationType
        {
            get
            {
                return this._ClassificationType;
            }
            set
            {
                // Switching to ToleranceUsage restores the range thresholds to 100 and 200 before
                // the single Changed event, so values entered under another type are not carried
                // over. Switching to any other type keeps the current thresholds.
                if ( this._ClassificationType != value )
                {
                    this._ClassificationType = value;
                    if ( this._ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
                    {
                        this._YellowRangeThreshold = DefaultYellowRangeToleranceUsageThreshold;
                        this._RedRangeThreshold = DefaultRedRangeToleranceUsageThreshold;
                    }
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// The four Check*Limits flags follow one pattern. CheckLimit, GetCheckLimitName and
        /// ConvertTo62 map each WellKnownToleranceLimits value onto one of them.
        /// </summary>
        public bool CheckWarningLimits
        {
            get
            {
                return this._CheckWarningLimits;
            }
            set
            {
                if ( this._CheckWarningLimits != value )
                {
                    this._CheckWarningLimits = value;
                    this.OnChanged();
                }
            }
        }

        public bool CheckControlLimits
        {
            get
            {
                return this._CheckControlLimits;
            }
            set
            {
                if ( this._CheckControlLimits != value )
                {
                    this._CheckControlLimits = value;
                    this.OnChanged();
                }
            }
        }

        public bool CheckToleranceLimits
        {
            get
            {
                return this._CheckToleranceLimits;
            }
            set
            {
                if ( this._CheckToleranceLimits != value )
                {
                    this._CheckToleranceLimits = value;
                    this.OnChanged();
                }
            }
        }

        public bool CheckScrapLimits
        {
            get
            {
                return this._CheckScrapLimits;
            }
            set
            {
                if ( this._CheckScrapLimits != value )
                {
                    this._CheckScrapLimits = value;
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the type of colors used for the quality information
        /// </summary>
        [I18NName( "Prop.Colors", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "Colors", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty( RefreshEditorOnChange = true )]
        [EnumPropertyMetadata( ResourceType = typeof( QualityTrafficLightColors ) )]
        public QualityTrafficLightColors Colors
        {
            get
            {
                // The result is derived on read. A stored FreeClassification under PageStatusFlag
                // reads as RedYellowGreen, and ToleranceExceedance always reads as
                // FreeClassification whatever is stored. The stored field is not rewritten, so
                // switching the type back brings back the earlier choice.
                if ( ClassificationType == QualityTrafficLightClassificationType.PageStatusFlag &&
                     this._Colors == QualityTrafficLightColors.FreeClassification )
                {
                    return QualityTrafficLightColors.RedYellowGreen;
                }

                if ( ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
                {
                    return QualityTrafficLightColors.FreeClassification;
                }

                return this._Colors;
            }
            set
            {
                // Compares against the stored field, not the derived getter value. For example,
                // under ToleranceExceedance, setting RedGreen changes the field and raises
                // Changed, although the getter still returns FreeClassification.
                if ( this._Colors != value )
                {
                    this._Colors = value;
                    this.OnChanged();
                }
            }
        }

        [I18NName( "Prop.ToleranceUsageClassificationSettings",
            typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "ToleranceUsageClassificationSettings",
            typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        public ToleranceUsageClassificationSettings ToleranceUsageClassificationSettings
        {
            get
            {
                ToleranceUsageClassificationSettings toleranceUsageClassificationSettings = null;
                // Returns null unless the derived Colors is FreeClassification and the type is
                // ToleranceUsage. In that case the first read creates a default instance, so a
                // read from Serialize, Equals or GetColorSettingsMode can also allocate the nested
                // settings.
                if ( Colors == QualityTrafficLightColors.FreeClassification &&
                     ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
                {
                    if ( this._ToleranceUsageClassificationSettings == null )
                    {
                        this._ToleranceUsageClassificationSettings = new ToleranceUsageClassificationSettings();
                    }

                    toleranceUsageClassificationSettings = this._ToleranceUsageClassificationSettings;
                }

                return toleranceUsageClassificationSettings;
            }
            set
            {
                // Uses object.Equals, so the nested type's own equality decides whether Changed is
                // raised, and assigning null over an existing instance counts as a change. A value
                // set while the getter's condition does not hold is stored, but it is not returned
                // until the condition holds.
                if ( !Equals( this._ToleranceUsageClassificationSettings, value ) )
                {
                    this._ToleranceUsageClassificationSettings = value;
                    this.OnChanged();
                }
            }
        }

        [I18NName( "Prop.ToleranceUsageClassificationSettings",
            typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "ToleranceUsageClassificationSettings",
            typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        public ToleranceExceedanceClassificationSettings ToleranceExceedanceClassificationSettings
        {
            get
            {
                ToleranceExceedanceClassificationSettings toleranceExceedanceClassificationSettings = null;
                // Colors always reads as FreeClassification under ToleranceExceedance. So this
                // getter returns a non-null instance whenever the type is ToleranceExceedance, and
                // creates one on the first read.
                if ( Colors == QualityTrafficLightColors.FreeClassification &&
                     ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
                {
                    if ( this._ToleranceExceedanceClassificationSettings == null )
                    {
                        this._ToleranceExceedanceClassificationSettings = new ToleranceExceedanceClassificationSettings();
                    }

                    toleranceExceedanceClassificationSettings = this._ToleranceExceedanceClassificationSettings;
                }

                return toleranceExceedanceClassificationSettings;
            }
            set
            {
                if ( !Equals( this._ToleranceExceedanceClassificationSettings, value ) )
                {
                    this._ToleranceExceedanceClassificationSettings = value;
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the free classification threshold for the yellow range in tolerance usage
        /// </summary>
        [I18NName( "Prop.YellowRangeThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "YellowRangeThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        [NumericPropertyMetadata( Format = @"0 \%" )]
        public double YellowRangeThreshold
        {
            get
            {
                return this._YellowRangeThreshold;
            }
            set
            {
                // The stored value is clamped to between 1 and the current red threshold: with red
                // at 200, setting 250 stores 200 and setting 0.5 stores 1. Changed is raised
                // whenever the input differs from the stored value, even when clamping yields the
                // same number, as when 300 is set while yellow already equals red.
                if ( !value.IsEqualTo( this._YellowRangeThreshold ) )
                {
                    this._YellowRangeThreshold = Math.Max( Math.Min( value, this._RedRangeThreshold ), 1.0 );
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the free classification threshold for the red range in tolerance usage
        /// </summary>
        [I18NName( "Prop.RedRangeThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "RedRangeThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        [NumericPropertyMetadata( Format = @"0 \%" )]
        public double RedRangeThreshold
        {
            get
            {
                return this._RedRangeThreshold;
            }
            set
            {
                if ( !value.IsEqualTo( this._RedRangeThreshold ) )
                {
                    // Red cannot fall below yellow: with yellow at 100, setting 50 stores 100.
                    // There is no upper bound. Yellow is capped by red and red is floored by
                    // yellow, so the order of assignments matters when both move. To go from
                    // 100/200 to 250/300, set red to 300 first; otherwise yellow stops at 200.
                    this._RedRangeThreshold = Math.Max( value, this._YellowRangeThreshold );
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Selects the way the quality traffic light switches
        /// </summary>
        [I18NName( "Prop.TrafficLightSwitchingBehaviour", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "TrafficLightSwitchingBehaviour", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty( RefreshEditorOnChange = true )]
        [EnumPropertyMetadata( ResourceType = typeof( QualityTrafficLightSwitchingBehaviour ) )]
        public QualityTrafficLightSwitchingBehaviour TrafficLightSwitchingBehaviour
        {
            get
            {
                return this._TrafficLightSwitchingBehaviour;
            }
            set
            {
                // Classic hides both light thresholds in the editor, while PercentOOT makes Equals
                // and Serialize include them.
                if ( this._TrafficLightSwitchingBehaviour != value )
                {
                    this._TrafficLightSwitchingBehaviour = value;
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the free classification threshold for the yellow light
        /// </summary>
        [I18NName( "Prop.YellowLightThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "YellowLightThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        [NumericPropertyMetadata( Format = @"0 \%" )]
        public double YellowLightThreshold
        {
            get
            {
                return this._YellowLightThreshold;
            }
            set
            {
                if ( !value.IsEqualTo( this._YellowLightThreshold ) )
                {
                    // Clamped to between 0.01 and the current red light threshold: with red at 5,
                    // setting 7 stores 5 and setting 0 stores 0.01.
                    this._YellowLightThreshold = Math.Max( Math.Min( value, this._RedLightThreshold ), 0.01 );
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Indicates the free classification threshold for the red light
        /// </summary>
        [I18NName( "Prop.RedLightThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [I18NDescription( "RedLightThreshold", typeof( QualityTrafficLightClassificationSettings ) )]
        [EditorProperty]
        [NumericPropertyMetadata( Format = @"0 \%" )]
        public double RedLightThreshold
        {
            get
            {
                return this._RedLightThreshold;
            }
            set
            {
                if ( !value.IsEqualTo( this._RedLightThreshold ) )
                {
                    // Floored at the yellow light threshold, with no upper bound: with yellow at
                    // 2, setting 1 stores 2. As with the range pair, raise red first when moving
                    // both thresholds upward.
                    this._RedLightThreshold = Math.Max( value, this._YellowLightThreshold );
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Returns the flag that matches the limit kind, and false for any value outside the four
        /// handled cases.
        /// </summary>
        public bool CheckLimit( WellKnownToleranceLimits limit )
        {
            switch ( limit )
            {
                case WellKnownToleranceLimits.ToleranceLimit:
                    return this.CheckToleranceLimits;

                case WellKnownToleranceLimits.WarningLimit:
                    return this.CheckWarningLimits;

                case WellKnownToleranceLimits.ControlLimit:
                    return this.CheckControlLimits;

                case WellKnownToleranceLimits.ScrapLimit:
                    return this.CheckScrapLimits;
            }

            return false;
        }

        /// <summary>
        /// Starts from StatusColors, which is also the result for any type not handled below.
        /// </summary>
        public ColorSettingsMode GetColorSettingsMode()
        {
            ColorSettingsMode colorSettingsMode = ColorSettingsMode.StatusColors;

            switch ( this.ClassificationType )
            {
                case QualityTrafficLightClassificationType.ToleranceLimits:
                    colorSettingsMode = ColorSettingsMode.LimitColors;
                    break;

                // PageStatusFlag always yields StatusColors. ToleranceUsage yields MultiColor
                // exactly when the nested usage settings getter returns non-null, which happens
                // when Colors is FreeClassification, and StatusColors for any other color. Calling
                // that getter may create the nested instance.
                case QualityTrafficLightClassificationType.PageStatusFlag:
                case QualityTrafficLightClassificationType.ToleranceUsage:
                    if ( ClassificationType == QualityTrafficLightClassificationType.PageStatusFlag ||
                         this.ToleranceUsageClassificationSettings == null )
                    {
                        colorSettingsMode = ColorSettingsMode.StatusColors;
                    }
                    else
                    {
                        colorSettingsMode = ColorSettingsMode.MultiColor;
                    }
                    break;

                // ToleranceExceedance always yields MultiColor, in line with Colors always reading
                // as FreeClassification for this type.
                case QualityTrafficLightClassificationType.ToleranceExceedance:
                    colorSettingsMode = ColorSettingsMode.MultiColor;
                    break;
            }

            return colorSettingsMode;
        }

        /// <summary>
        /// Uses the same mapping as CheckLimit but returns the flag property's name; an unhandled
        /// limit yields an empty string.
        /// </summary>
        public string GetCheckLimitName( WellKnownToleranceLimits limit )
        {
            switch ( limit )
            {
                case WellKnownToleranceLimits.ToleranceLimit:
                    return nameof( this.CheckToleranceLimits );

                case WellKnownToleranceLimits.WarningLimit:
                    return nameof( this.CheckWarningLimits );

                case WellKnownToleranceLimits.ControlLimit:
                    return nameof( this.CheckControlLimits );

                case WellKnownToleranceLimits.ScrapLimit:
                    return nameof( this.CheckScrapLimits );
            }

            return "";
        }

        /// <summary>
        /// Passes this object as sender with empty arguments. The null-conditional call does
        /// nothing when there are no subscribers.
        /// </summary>
        private void OnChanged()
        {
            this.Changed?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Compares in stages. First come the type, the derived Colors and all four check flags.
        /// The type-specific data is compared only if those match. Then comes the switching
        /// behaviour, and the light thresholds only under PercentOOT. Doubles are compared with
        /// IsEqualTo rather than ==, and a null argument yields false.
        /// </summary>
        public bool Equals( QualityTrafficLightClassificationSettings other )
        {
            bool isEqual = false;

            if ( other != null )
            {
                isEqual = other.ClassificationType == this.ClassificationType;
                isEqual &= other.Colors == this.Colors;
                isEqual &= other.CheckToleranceLimits == this.CheckToleranceLimits;
                isEqual &= other.CheckControlLimits == this.CheckControlLimits;
                isEqual &= other.CheckWarningLimits == this.CheckWarningLimits;
                isEqual &= other.CheckScrapLimits == this.CheckScrapLimits;

                if ( isEqual )
                {

                    // Range thresholds count only for ToleranceUsage with a fixed color scheme.
                    // ToleranceExceedance always reads Colors as FreeClassification, so it always
                    // compares its nested settings instead. Under ToleranceLimits or
                    // PageStatusFlag no range data is compared, so two objects that differ only
                    // there are equal.
                    if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage ||
                         this.ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
                    {
                        if ( this.Colors != QualityTrafficLightColors.FreeClassification )
                        {
                            isEqual &= other.YellowRangeThreshold.IsEqualTo( this.YellowRangeThreshold );
                            isEqual &= other.RedRangeThreshold.IsEqualTo( this.RedRangeThreshold );
                        }
                        else if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
                        {
                            // Uses object.Equals on the getters, which may create default nested
                            // instances on both objects during the comparison.
                            isEqual &= Equals( other.ToleranceUsageClassificationSettings,
                                this.ToleranceUsageClassificationSettings );
                        }
                        else
                        {
                            isEqual &= Equals( other.ToleranceExceedanceClassificationSettings,
                                this.ToleranceExceedanceClassificationSettings );
                        }
                    }
                }

                isEqual &= other.TrafficLightSwitchingBehaviour == this.TrafficLightSwitchingBehaviour;
                // Light thresholds matter only for PercentOOT, so under Classic two objects with
                // different light thresholds are equal.
                if ( isEqual && this.TrafficLightSwitchingBehaviour ==
                      QualityTrafficLightSwitchingBehaviour.PercentOOT )
                {
                    isEqual &= other.YellowLightThreshold.IsEqualTo( this.YellowLightThreshold );
                    isEqual &= other.RedLightThreshold.IsEqualTo( this.RedLightThreshold );
                }
            }

            return isEqual;
        }

        public override bool Equals( object obj )
        {
            // Any object that is not of this type becomes null and therefore compares unequal.
            return this.Equals( obj as QualityTrafficLightClassificationSettings );
        }

        public override int GetHashCode()
        {
            // Hashes only the three enum values that Equals always compares, so any two objects
            // that Equals treats as equal get the same hash code.
            return this.ClassificationType.GetHashCode() ^
                   this.Colors.GetHashCode() ^
                   this.TrafficLightSwitchingBehaviour.GetHashCode();
        }

        /// <summary>
        /// Runs only with a configuration, with free classification allowed and with type
        /// PageStatusFlag. It switches to ToleranceLimits and rebuilds the old color behaviour as
        /// check flags. All four flags are cleared. Then the flag for the configuration's red range
        /// limit is set, plus the flag for its yellow range limit when Colors is RedYellowGreen.
        /// Each step goes through the setters, so Changed can fire several times.
        /// </summary>
        public void ConvertTo62( ToleranceLimitsConfiguration toleranceLimitsConfiguration )
        {
            if ( toleranceLimitsConfiguration != null && this._AllowFreeClassification &&
                 this.ClassificationType == QualityTrafficLightClassificationType.PageStatusFlag )
            {
                this.ClassificationType = QualityTrafficLightClassificationType.ToleranceLimits;
                this.CheckToleranceLimits = false;
                this.CheckControlLimits = false;
                this.CheckScrapLimits = false;
                this.CheckWarningLimits = false;

                var limits = new List<WellKnownToleranceLimits>
                {
                    toleranceLimitsConfiguration.RedRangeLimit
                };
                // Colors is read after the type has become ToleranceLimits, so the getter returns
                // the stored field. A stored FreeClassification, which read as RedYellowGreen
                // under PageStatusFlag, now adds no yellow limit.
                if ( this.Colors == QualityTrafficLightColors.RedYellowGreen )
                {
                    limits.Add( toleranceLimitsConfiguration.YellowRangeLimit );
                }

                // For example, with red range ToleranceLimit and yellow range WarningLimit under
                // RedYellowGreen, only CheckToleranceLimits and CheckWarningLimits end up true. If
                // both limits are the same kind, that one flag is set twice, and a kind outside
                // the four cases enables nothing.
                foreach ( WellKnownToleranceLimits limit in limits )
                {
                    switch ( limit )
                    {
                        case WellKnownToleranceLimits.ToleranceLimit:
                            this.CheckToleranceLimits = true;
                            break;

                        case WellKnownToleranceLimits.WarningLimit:
                            this.CheckWarningLimits = true;
                            break;

                        case WellKnownToleranceLimits.ControlLimit:
                            this.CheckControlLimits = true;
                            break;

                        case WellKnownToleranceLimits.ScrapLimit:
                            this.CheckScrapLimits = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the quality traffic light settings
        /// </summary>
        public void Serialize( IWritableNode node )
        {
            // Writes only the elements the current state uses. Colors is written only for
            // PageStatusFlag and ToleranceUsage, the check flags only for ToleranceLimits, the
            // range thresholds for ToleranceUsage and ToleranceExceedance, and the light
            // thresholds only for PercentOOT. An object reading this data keeps its own values for
            // the omitted elements.
            node.WriteEnumElement( "ClassificationType", this.ClassificationType );
            if ( this.ClassificationType == QualityTrafficLightClassificationType.PageStatusFlag ||
                 this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
            {
                node.WriteEnumElement( "Colors", this.Colors );
            }
            if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceLimits )
            {
                node.WriteBooleanElement( "CheckToleranceLimits", this.CheckToleranceLimits );
                node.WriteBooleanElement( "CheckWarningLimits", this.CheckWarningLimits );
                node.WriteBooleanElement( "CheckControlLimits", this.CheckControlLimits );
                node.WriteBooleanElement( "CheckScrapLimits", this.CheckScrapLimits );
            }

            // The getters decide whether the nested blocks are written, and reading them may
            // create default instances. So a ToleranceUsage object under FreeClassification, or
            // any ToleranceExceedance object, always writes its block. PushNode and PopNode nest
            // each block's elements under the name that Deserialize matches.
            if ( this.ToleranceUsageClassificationSettings != null )
            {
                node.PushNode( "ToleranceUsageClassificationSettings" );
                this.ToleranceUsageClassificationSettings.Serialize( node );
                node.PopNode();
            }

            if ( this.ToleranceExceedanceClassificationSettings != null )
            {
                node.PushNode( "ToleranceExceedanceClassificationSettings" );
                this.ToleranceExceedanceClassificationSettings.Serialize( node );
                node.PopNode();
            }

            if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage ||
                 this.ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
            {
                node.WriteDoubleElement( "YellowRangeThreshold", this.YellowRangeThreshold );
                node.WriteDoubleElement( "RedRangeThreshold", this.RedRangeThreshold );
            }

            node.WriteEnumElement( "TrafficLightSwitchingBehaviour", this.TrafficLightSwitchingBehaviour );

            if ( this.TrafficLightSwitchingBehaviour == QualityTrafficLightSwitchingBehaviour.PercentOOT )
            {
                node.WriteDoubleElement( "YellowLightThreshold", this.YellowLightThreshold );
                node.WriteDoubleElement( "RedLightThreshold", this.RedLightThreshold );
            }

            // Both allow flags are always written. The free classification flag goes under
            // AllowCustomToleranceUsageClassification, the name Deserialize matches for it.
            node.WriteBooleanElement( "AllowCustomToleranceUsageClassification", this._AllowFreeClassification );
            node.WriteBooleanElement( "AllowCustomTrafficLightSwitch", this._AllowCustomTrafficLightSwitch );
        }

        /// <summary>
        /// Deserializes the quality traffic light settings
        /// </summary>
        public bool Deserialize( IReadableNode node )
        {
            // Called once per element; it returns true when it handles the element name and false
            // otherwise. Values go straight into the fields, so setter clamping and Changed are
            // skipped, and thresholds are stored exactly as read.
            var version74 = new Version( 7, 4 );

            switch ( node.Name )
            {
                case "ClassificationType":
                    // Data older than version 7.4 may hold the value WarningLimitTolerance, which
                    // is mapped to PageStatusFlag; any other value is read as the current enum.
                    if ( node.Version < version74 && node.ReadStringElement() == "WarningLimitTolerance" )
                    {
                        this._ClassificationType = QualityTrafficLightClassificationType.PageStatusFlag;
                    }
                    else
                    {
                        this._ClassificationType = node.ReadEnumElement<QualityTrafficLightClassificationType>();
                    }
                    return true;
                case "Colors":
                    this._Colors = node.ReadEnumElement<QualityTrafficLightColors>();
                    return true;
                case "ToleranceUsageClassificationSettings":
                    // Nested settings are read into a new instance, which then replaces any
                    // instance already held.
                    var tolUsageClassificationSettings = new ToleranceUsageClassificationSettings();
                    node.Deserialize( tolUsageClassificationSettings );
                    this._ToleranceUsageClassificationSettings = tolUsageClassificationSettings;
                    return true;
                case "ToleranceExceedanceClassificationSettings":
                    var tolExceedanceClassificationSettings = new ToleranceExceedanceClassificationSettings();
                    node.Deserialize( tolExceedanceClassificationSettings );
                    this._ToleranceExceedanceClassificationSettings = tolExceedanceClassificationSettings;
                    return true;
                case "YellowRangeThreshold":
                    this._YellowRangeThreshold = node.ReadDoubleElement();
                    return true;
                case "RedRangeThreshold":
                    this._RedRangeThreshold = node.ReadDoubleElement();
                    return true;
                case "TrafficLightSwitchingBehaviour":
                    this._TrafficLightSwitchingBehaviour = node.ReadEnumElement<QualityTrafficLightSwitchingBehaviour>();
                    return true;
                case "YellowLightThreshold":
                    this._YellowLightThreshold = node.ReadDoubleElement();
                    return true;
                case "RedLightThreshold":
                    this._RedLightThreshold = node.ReadDoubleElement();
                    return true;
                case "AllowCustomToleranceUsageClassification":
                    this._AllowFreeClassification = node.ReadBooleanElement();
                    return true;
                case "AllowCustomTrafficLightSwitch":
                    this._AllowCustomTrafficLightSwitch = node.ReadBooleanElement();
                    return true;
                case "CheckToleranceLimits":
                    this._CheckToleranceLimits = node.ReadBooleanElement();
                    return true;
                case "CheckWarningLimits":
                    this._CheckWarningLimits = node.ReadBooleanElement();
                    return true;
                case "CheckControlLimits":
                    this._CheckControlLimits = node.ReadBooleanElement();
                    return true;
                case "CheckScrapLimits":
                    this._CheckScrapLimits = node.ReadBooleanElement();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resets only the four thresholds and the nested settings, because Serialize omits these
        /// in some states. An omitted threshold therefore ends up at its default instead of a
        /// leftover value. The type, colors, switching behaviour, check flags and allow flags keep
        /// their current values when the data lacks them.
        /// </summary>
        public void BeginDeserialization( Version version )
        {
            // Reset settings when deserializing to prevent a duplicate deserialization (export/import page).
            this._YellowRangeThreshold = DefaultYellowRangeToleranceUsageThreshold;
            this._RedRangeThreshold = DefaultRedRangeToleranceUsageThreshold;
            this._YellowLightThreshold = DefaultYellowLightThreshold;
            this._RedLightThreshold = DefaultRedLightThreshold;
            this._ToleranceUsageClassificationSettings = null;
            this._ToleranceExceedanceClassificationSettings = null;
        }

        /// <summary>
        /// Does nothing, so deserialization is not followed by any clamping or Changed event.
        /// </summary>
        public void EndDeserialization( Version version )
        {
        }

        /// <summary>
        /// Used to define the settings dialog look and feel
        /// </summary>
        public void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
        {
            // Ordering
            propertyDescriptors[ nameof( this.ClassificationType ) ].EditorProperties.Position = 100;
            // The positions set the display order: type and colors first, then the range
            // thresholds and nested settings, then the switching behaviour and light thresholds.
            // The removals below depend on ClassificationType, Colors and
            // TrafficLightSwitchingBehaviour, the three properties marked to refresh the editor on
            // change, and on the two allow flags.
            propertyDescriptors[ nameof( this.Colors ) ].EditorProperties.Position = 102;
            propertyDescriptors[ nameof( this.YellowRangeThreshold ) ].EditorProperties.Position = 104;
            propertyDescriptors[ nameof( this.RedRangeThreshold ) ].EditorProperties.Position = 105;
            propertyDescriptors[ nameof( this.ToleranceUsageClassificationSettings ) ].EditorProperties.Position = 106;
            propertyDescriptors[ nameof( this.ToleranceExceedanceClassificationSettings ) ].EditorProperties.Position =
                    107;
            propertyDescriptors[ nameof( this.TrafficLightSwitchingBehaviour ) ].EditorProperties.Position = 110;
            propertyDescriptors[ nameof( this.YellowLightThreshold ) ].EditorProperties.Position = 111;
            propertyDescriptors[ nameof( this.RedLightThreshold ) ].EditorProperties.Position = 112;

            // Range thresholds are shown only for ToleranceUsage.
            if ( this.ClassificationType != QualityTrafficLightClassificationType.ToleranceUsage )
            {
                propertyDescriptors.Remove( nameof( this.YellowRangeThreshold ) );
                propertyDescriptors.Remove( nameof( this.RedRangeThreshold ) );
            }

            // Visibility
            if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance ||
                 this.ClassificationType == QualityTrafficLightClassificationType.ToleranceLimits )
            {
                // Colors is hidden for ToleranceExceedance and ToleranceLimits. For the other
                // types, its filter holds nothing when free classification is allowed under
                // ToleranceUsage, and holds FreeClassification otherwise. The ClassificationType
                // filter that follows holds PageStatusFlag when free classification is allowed,
                // and ToleranceExceedance and ToleranceLimits when it is not.
                propertyDescriptors.Remove( nameof( this.Colors ) );
            }
            else
            {
                ( ( EnumPropertyMetadataAttribute )propertyDescriptors[ nameof( this.Colors ) ].Metadata ).Filter =
                    this._AllowFreeClassification &&
                    this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage
                        ? new object[] { }
                        : new object[] { QualityTrafficLightColors.FreeClassification };
            }

            ( ( EnumPropertyMetadataAttribute )propertyDescriptors[ nameof( this.ClassificationType ) ].Metadata ).
                Filter = this._AllowFreeClassification
                    ? new object[] { QualityTrafficLightClassificationType.PageStatusFlag }
                    : new object[]
                    {
                        QualityTrafficLightClassificationType.ToleranceExceedance,
                        QualityTrafficLightClassificationType.ToleranceLimits
                    };

            // RedGreen has no yellow stage, so both yellow thresholds are hidden.
            if ( this.Colors == QualityTrafficLightColors.RedGreen )
            {
                propertyDescriptors.Remove( nameof( this.YellowLightThreshold ) );
                propertyDescriptors.Remove( nameof( this.YellowRangeThreshold ) );
            }

            // Fixed color schemes hide both nested settings. FreeClassification hides the range
            // thresholds instead and keeps only the nested settings that match the type.
            if ( this.Colors != QualityTrafficLightColors.FreeClassification )
            {
                propertyDescriptors.Remove( nameof( this.ToleranceUsageClassificationSettings ) );
                propertyDescriptors.Remove( nameof( this.ToleranceExceedanceClassificationSettings ) );
            }
            else
            {
                propertyDescriptors.Remove( nameof( this.YellowRangeThreshold ) );
                propertyDescriptors.Remove( nameof( this.RedRangeThreshold ) );

                if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
                {
                    propertyDescriptors.Remove( nameof( this.ToleranceExceedanceClassificationSettings ) );
                }
                else if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
                {
                    propertyDescriptors.Remove( nameof( this.ToleranceUsageClassificationSettings ) );
                }
            }

            // The switching behaviour is editable only when custom switching is allowed. Its
            // current value still decides below whether the light thresholds show.
            if ( !this._AllowCustomTrafficLightSwitch )
            {
                propertyDescriptors.Remove( nameof( this.TrafficLightSwitchingBehaviour ) );
            }

            if ( this.TrafficLightSwitchingBehaviour == QualityTrafficLightSwitchingBehaviour.Classic )
            {
                propertyDescriptors.Remove( nameof( this.YellowLightThreshold ) );
                propertyDescriptors.Remove( nameof( this.RedLightThreshold ) );
            }

            // Gives the range thresholds descriptions specific to the classification type, looked
            // up by resource key.
            if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceUsage )
            {
                propertyDescriptors[ nameof( this.YellowRangeThreshold ) ].Description =
                    ResourceHelper.Get<QualityTrafficLightClassificationSettings>(
                        "YellowRangeToleranceUsageThreshold" );

                propertyDescriptors[ nameof( this.RedRangeThreshold ) ].Description =
                    ResourceHelper.Get<QualityTrafficLightClassificationSettings>(
                        "RedRangeToleranceUsageThreshold" );
            }
            else if ( this.ClassificationType == QualityTrafficLightClassificationType.ToleranceExceedance )
            {
                propertyDescriptors[ nameof( this.YellowRangeThreshold ) ].Description =
                    ResourceHelper.Get<QualityTrafficLightClassificationSettings>(
                        "YellowRangeToleranceExceedanceThreshold" );

                propertyDescriptors[ nameof( this.RedRangeThreshold ) ].Description =
                    ResourceHelper.Get<QualityTrafficLightClassificationSettings>(
                        "RedRangeToleranceExceedanceThreshold" );
            }
        }

        /// <summary>
        /// Default traffic light settings
        /// </summary>
        public static readonly QualityTrafficLightClassificationSettings Default =
            new QualityTrafficLightClassificationSettings();

        /// <summary>
        /// Tells which color source displays the light. GetColorSettingsMode picks it from the
        /// classification type and, for ToleranceUsage, from whether free classification colors are
        /// active.
        /// </summary>
        public enum ColorSettingsMode : byte
        {
            /// <summary>
            /// Displaying the qualitytrafficlight in colors of the infopack (yellow, green, red).
            /// </summary>
            StatusColors,

            /// <summary>
            /// Displaying the qualitytrafficlight with classification customized colors.
            /// </summary>
            LimitColors,

            /// <summary>
            /// Displaying the qualitytrafficlight with customized multicolors based on ranges.
            /// </summary>
            MultiColor,
        }
    }
}
