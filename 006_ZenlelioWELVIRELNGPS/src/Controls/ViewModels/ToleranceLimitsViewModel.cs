using System;
using System.ComponentModel;
using System.Text;
using Common;
using Zenlelio.WELVIREL.NGPS.Controls.Views;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    /// <summary>
    /// Context of the tolerance limits view / tolerance limits configuration view
    /// </summary>
    public class ToleranceLimitsViewModel : ViewModelBase<ToleranceLimits>
    {
        #region ========== Constructors ==========

        /// <summary>
        ///   Initializes a new instance of the <see cref="ToleranceLimitsViewModel" /> class.
        /// </summary>
        /// <param name="limits">The limits.</param>
        /// <param name="inspectionPlanLookupService">The inspection plan lookup service.</param>
        /// <param name="messenger">The messenger.</param>
        public ToleranceLimitsViewModel(ToleranceLimits limits, IInspectionPlanLookupService inspectionPlanLookupService, IMessenger messenger = default)
            : base(limits, messenger)
        {
            // The lookup service is required because the tooltip reads its configuration on every
            // access.
            _InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
        }
        #endregion

        #region ========== Properties ==========

        /// <summary>
        /// Gets the water mark name.
        /// </summary>
        /// <value>
        /// The water mark name.
        /// </value>
        public string WaterMarkName => string.IsNullOrEmpty(Model.CustomName) ? DefaultName : string.Empty;

        /// <summary>
        /// Gets the name of the default.
        /// </summary>
        /// <value>
        /// The name of the default.
        /// </value>
        public string DefaultName => new LocalizableEnumConverter(typeof(WellKnownToleranceLimits)).ConvertToString(Model.WellKnownLimitKey);

        /// <summary>
        /// Gets or sets the name of the custom.
        /// </summary>
        /// <value>
        /// The name of the custom.
        /// </value>
        public string CustomName
        {
            get => Model.CustomName;
            set
            {
                // The comparison is against Name, not CustomName, so typing a value equal to the
                // current name leaves CustomName unchanged.
                if (Model.Name != value)
                {
                    Model.CustomName = value;
                }
                // Raised even when nothing was stored, so the binding re-reads the model value and
                // drops rejected input.
                RaisePropertyChanged(nameof(CustomName));
            }
        }

        /// <summary>
        /// Gets the tooltip of the control.
        /// </summary>
        public string Tooltip
        {
            get
            {
                var builder = new StringBuilder();
                // The first line names the well-known limit, using the same localized text as
                // DefaultName.
                builder.Append(ResourceHelper.Format<ToleranceLimitsConfigurationView>("NameTooltip", new LocalizableEnumConverter(typeof(WellKnownToleranceLimits)).ConvertToString(Model.WellKnownLimitKey)));
                builder.AppendLine().AppendLine();

                var lowerLimit = ResourceHelper.Get<ToleranceLimitsConfigurationView>("LowerLimit");
                var upperLimit = ResourceHelper.Get<ToleranceLimitsConfigurationView>("UpperLimit");
                // Both labels are padded to the longer one so the two K-numbers line up; with
                // labels of 5 and 7 characters, the shorter one gets two trailing spaces.
                var max = Math.Max(lowerLimit.Length, upperLimit.Length);
                lowerLimit = lowerLimit.PadRight(max);
                upperLimit = upperLimit.PadRight(max);

                // The limit key is shown with a leading "K", matching the attribute keys used in
                // CalculateLimitTooltip.
                builder.Append(lowerLimit).Append(" K").Append(Model.LowerLimitKey);

                // Without a configuration only the label and key are shown, with no description or
                // "not used" text.
                if (_InspectionPlanLookupService.Configuration != null)
                {
                    var definition = _InspectionPlanLookupService.Configuration.GetDefinition(Entity.Characteristic, Model.LowerLimitKey);
                    builder.Append(" - ");
                    // A key with no definition on the characteristic entity is reported as not
                    // used rather than left blank.
                    builder.Append(definition != null ? $"'{definition.Description}'" : ResourceHelper.Get<ToleranceLimitsConfigurationView>("AttributeNotUsed"));
                }
                builder.AppendLine();
                builder.Append(upperLimit).Append(" K").Append(Model.UpperLimitKey);

                if (_InspectionPlanLookupService.Configuration != null)
                {
                    var definition = _InspectionPlanLookupService.Configuration.GetDefinition(Entity.Characteristic, Model.UpperLimitKey);
                    builder.Append(" - ");
                    builder.Append(definition != null ? $"'{definition.Description}'" : ResourceHelper.Get<ToleranceLimitsConfigurationView>("AttributeNotUsed"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the auto limit tolerance usage.
        /// </summary>
        public double AutoLimitToleranceUsage
        {
            get => Model.AutoLimitToleranceUsage;
            set
            {
                Model.AutoLimitToleranceUsage = value;
                RaisePropertyChanged(nameof(AutoLimitToleranceUsage));
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether [calculate limit].
        /// </summary>
        public bool CalculateLimit
        {
            get => Model.AutoLimit;
            set
            {
                Model.AutoLimit = value;
                RaisePropertyChanged(nameof(CalculateLimit));
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this <see cref="ToleranceLimitsViewModel"/> is a tolerance.
        /// </summary>
        public bool IsToleranceLimit => Model.WellKnownLimitKey == WellKnownToleranceLimits.Tolerance;
        
        /// <summary>
        /// Gets the calculate limit tooltip.
        /// </summary>
        public string CalculateLimitTooltip
        {
            // Both keys get the same "K" prefix as in Tooltip, so the two texts name the
            // attributes alike.
            get { return ResourceHelper.Format<ToleranceLimitsConfigurationView>("CalculateLimitTooltip", $"K{Model.LowerLimitKey}", $"K{Model.UpperLimitKey}"); }
        }
        #endregion

        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
    }
}
