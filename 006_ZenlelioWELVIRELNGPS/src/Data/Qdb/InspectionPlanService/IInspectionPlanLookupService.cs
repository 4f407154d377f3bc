namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    /// Subclass of <see cref="IInspectionPlanService" /> that handles
    /// all lookup requests and observes the <see cref="IInspectionPlanService" /> regarding history and time.
    /// This limits the potentially large events of the <see cref="IInspectionPlanService" />, which makes
    /// the lookup service more efficient.
    /// </summary>
    public interface IInspectionPlanLookupService
    {
        #region Properties

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        Configuration Configuration { get; }

        /// <summary>
        /// Gets the catalogs used to resolve catalog attribute values.
        /// </summary>
        CatalogCollection Catalogs { get; }

        /// <summary>
        /// Gets the comparer.
        /// </summary>
        InspectionPlanEntityComparer Comparer { get; }

        /// <summary>
        /// Gets the comparer for the inspection plan.
        /// </summary>
        InspectionPlanEntityComparer DefaultInspectionPlanComparer { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the entity for the specified uuid.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns>The entity.</returns>
        IInspectionPlanEntity GetEntity(Guid uuid);

        /// <summary>
        /// Gets the entity for the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The entity.</returns>
        IInspectionPlanEntity GetEntity(PathInformation path);

        /// <summary>
        /// Gets the entity as it was at the given time; this only differs from the plain lookup
        /// when the plan history is in use.
        /// </summary>
        IInspectionPlanEntity GetEntity(Guid uuid, DateTime time);

        /// <summary>
        /// Gets the entity for the path as it was at the given time.
        /// </summary>
        IInspectionPlanEntity GetEntity(PathInformation path, DateTime time);

        /// <summary>
        /// Gets the direct children of the path, ordered by Comparer when sorted is true.
        /// </summary>
        IInspectionPlanEntity[] GetChildren(PathInformation path, bool sorted);

        /// <summary>
        /// Returns a state rather than a bool, so a caller can tell an unknown state apart from a
        /// known one.
        /// </summary>
        InspectionPlanEntityChildrenState HasChildren(PathInformation parentPath);

        #endregion
    }
}
