namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.WELVIREL.NGPS.Data.PlotData;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
    using Zenlelio.WELVIREL.NGPS.Element;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

    /// <summary>
    /// Subclasses supply the tooltip content; title and extension are both derived from the same
    /// Entities list fixed at construction.
    /// </summary>
    public abstract class PlotDataTooltipCreator<TElement> : ITooltipCreator
        where TElement : Element
    {
        private readonly IDataBindingService _DataBindingService;
        protected readonly TElement Element;
        protected readonly IReadOnlyList<IInspectionPlanEntity> Entities;

        /// <summary>
        /// Erstellt einen <see cref="PlotDataTooltipCreator{TElement}"/>.
        /// </summary>
        /// <param name="dataBindingService">Der <see cref="IDataBindingService"/>.</param>
        /// <param name="element">Das <see cref="Element"/> des Plots.</param>
        /// <param name="data">Die <see cref="PlotData"/>.</param>
        /// <param name="bundleKey">Der Schlüssel des <see cref="DataBundle"/>s.</param>
        protected PlotDataTooltipCreator(IDataBindingService dataBindingService, TElement element, PlotData? data, object? bundleKey) :
            this(dataBindingService, element, data, data?[bundleKey])
        {
        }

        /// <summary>
        /// Erstellt einen <see cref="PlotDataTooltipCreator{TElement}"/>.
        /// </summary>
        /// <param name="dataBindingService">Der <see cref="IDataBindingService"/>.</param>
        /// <param name="element">Das <see cref="Element"/> des Plots.</param>
        /// <param name="data">Die <see cref="PlotData"/>.</param>
        /// <param name="bundle">Das <see cref="DataBundle"/>, dass für diesen Tooltip verwendet werden soll.</param>
        protected PlotDataTooltipCreator(IDataBindingService dataBindingService, TElement element, PlotData? data, DataBundle? bundle)
        {
            // Only the binding service is checked for null; the element is stored as given.
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            Element = element;

            // A given bundle takes precedence over the configured characteristics, even when it
            // yields no entities.
            if (null != bundle)
            {
                // Data items that are null or whose measurement has no characteristic are dropped,
                // and repeated characteristics are kept once, so each entity appears once in
                // first-seen order.
                Entities = bundle.Select(dataItem => dataItem?.MeasurementValue.Characteristic).FilterNull().Distinct().ToArray();
            }
            else
            {
                // With no bundle, the entities come from the chart's configured characteristics;
                // if data, its characteristics or their items are null, Entities becomes an empty
                // array, so it is never null.
                Entities = data?.Characteristics?.Items?.Distinct().ToArray() ?? new IInspectionPlanEntity[0];
            }
        }

        /// <inheritdoc />
        public abstract Zenlelio.WELVIREL.PiWeb.Tooltips.Models.TooltipCollection CreateTooltipCollection();

        /// <inheritdoc />
        public ITooltipExtensionViewModel? CreateExtension()
        {
            return TooltipFactory.CreateExtension(_DataBindingService, Element, Entities);
        }

        /// <inheritdoc />
        public virtual Zenlelio.WELVIREL.PiWeb.Tooltips.Models.TooltipLine? CreateTitle()
        {
            return TooltipFactory.CreateTooltipTitle(Entities);
        }
    }
}
