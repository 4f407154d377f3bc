using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
    /// <summary>
    /// Represents a entity, which can be used by the filter mechanism. Normally it is not attached to an inspection plan, but calculated.
    /// </summary>
    public abstract class VirtualAttributeFilter : ISerializable
    {
        /// <summary>
        /// Returns whether the specified inspection plan entity is valid with the virtual attribute filter.
        /// </summary>
        /// <param name="entity">Inspection plan entity instance.</param>
        /// <returns>Returns true if the inspection plan entity is valid with the virtual attribute filter; otherwise, false.</returns>
        public abstract bool IsValid(IInspectionPlanEntity entity);

        /// <inheritdoc/>
        public virtual void BeginFilterOperation() { }

        /// <inheritdoc/>
        public virtual void EndFilterOperation() { }

        #region ISerializable

        /// <inheritdoc/>
        public virtual void Serialize(IWritableNode node) { }

        /// <inheritdoc/>
        public virtual bool Deserialize(IReadableNode node) => true;

        #endregion
    }
}
