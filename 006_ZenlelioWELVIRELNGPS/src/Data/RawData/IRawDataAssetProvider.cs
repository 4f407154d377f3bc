using System.Collections.Generic;
using System.Linq;

using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData
{
	/// <summary>
	/// Caches raw data assets per page and per element, and keeps track of which generated pages
	/// still need an update.
	/// </summary>
	public interface IRawDataAssetProvider
  {
    /// <summary>
    /// Gets a dictionary containing generated pages which need updates.
    /// </summary>
    IDictionary<GeneratedPage, bool> NeedsUpdate { get; }

    /// <summary>
    /// Updates an asset. It should only rerun parts which have changed since previous update.
    /// </summary>
    /// <param name="page">Element's parent page.</param>
    /// <param name="requestDataMode">The mode which is currently active.</param>
    /// <param name="assetElements">Collection which have variables containing <see cref="SystemVar"/> with current element.</param>
    void Update(Page page, RequestDataMode requestDataMode, IReadOnlyList<(Element.Element element, SystemVar[] variables)> assetElements);

    /// <summary>
    /// Removes page from cache. This will affect only that provider, which is related to parameter type.
    /// This is used for non-system variables which does not require assetElements for calculation.
    /// </summary>
    void Remove(Page page);

    /// <summary>
    /// Removes element from asset provider. E.g. moving out page from report.
    /// </summary>
    void Remove(Element.Element element);

    /// <summary>
    /// Tells if element is anyhow related to asset.
    /// </summary>
    /// <param name="element">Element which needs to be tested.</param>
    /// <param name="requestDataMode">Active <see cref="RequestDataMode"/>.</param>
    /// <returns><code>bool</code> which tells test result.</returns>
    bool IsAssetElement(Element.Element element, RequestDataMode requestDataMode);

    /// <summary>
    /// See description at <see cref="IsAssetElement"/>.
    /// </summary>
    bool IsAssetVariable(SystemVar variable, RequestDataMode requestDataMode);
  }

  /// <summary>
  /// Typed provider whose asset list can be read either for an element alone or filtered through a
  /// consumer's options.
  /// </summary>
  public interface IRawDataAssetProvider<TItem> : IRawDataAssetProvider
    where TItem : class
  {
    IReadOnlyList<TItem> GetAssetList(Element.Element element);
    IReadOnlyList<TItem> GetAssetList(Element.Element element, IRawDataAssetConsumer<TItem> consumer);
  }
}
