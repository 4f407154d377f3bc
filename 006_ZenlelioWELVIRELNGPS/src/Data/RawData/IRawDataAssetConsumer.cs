namespace Zenlelio.WELVIREL.NGPS.Data.RawData
{
  /// <summary>
  /// Implemented by elements that fetch items from a raw data asset provider, so each consumer can
  /// pass its own options for the fetch.
  /// </summary>
  public interface IRawDataAssetConsumer<TItem>
	  where TItem : class
	{
		/// <summary>
		///   Gets the options to use when fetching from the <see cref="IRawDataAssetProvider{T}" />.
		/// </summary>
		/// <returns>The options.</returns>
		RawDataAssetConsumerOptions<TItem> GetOptions();
	}

  /// <summary>
  /// Raw data consumer that also offers its raw data items and, for a given consuming element, the
  /// set of item indexes that element should see.
  /// </summary>
  public interface IRawDataIndexFilterElement : IRawDataAssetConsumer<NGPS.Element.RawData.RawDataItem>
  {
    System.Collections.Generic.IReadOnlyList<NGPS.Element.RawData.RawDataItem> RawDataItems { get; }
	  System.Collections.Generic.ICollection<int> GetRawDataIndexFilter(NGPS.Element.Element consumer);
  }
}
