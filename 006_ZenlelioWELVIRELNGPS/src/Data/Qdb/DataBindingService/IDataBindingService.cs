namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    using System.Collections.Generic;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    /// Gets elements which are specified in the data binding service interpreted like
    /// a control, e.g. a selection control defines, which elements are selected.
    /// </summary>
    public interface IDataBindingService
    {
        #region Functions

        /// <summary>
        /// Gets the entities which are defined within a data binding source.
        /// <para />
        /// The result can be empty, never <c>null</c>.
        /// </summary>
        /// <param name="dataBindingSource">The data binding.</param>
        /// <param name="sortEntities">If sort entities is true, results are ordered by model order.</param>
        IReadOnlyList<IInspectionPlanEntity> GetEntities(IDataBindingSource dataBindingSource, bool sortEntities = false);

        /// <summary>
        /// Gets the parent parts of all entities which results of a
        /// data binding source.
        /// <para />
        /// The result can be empty, never <c>null</c>.
        /// </summary>
        /// <param name="dataBindingSource">The data binding.</param>
        IReadOnlyList<IInspectionPlanEntity> GetParentParts(IDataBindingSource dataBindingSource);

        #endregion
    }
}
