namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    /// <summary>
    /// Settings which are needed to determine elements for generic data bindings.
    /// <para />
    /// This interface is implemented by parts in the report which provides
    /// the data binding service with this configuration.
    /// </summary>
    public interface IGenericDataBindingSettings
    {
        #region Properties

        /// <summary>
        /// Interpret to scope to the full layout (ams) or components (page) 
        /// </summary>
        GenericDataBindingScope Scope { get; }

        #endregion
    }
}
