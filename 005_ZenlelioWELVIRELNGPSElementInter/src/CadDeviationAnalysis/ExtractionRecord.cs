/*
 * Maps each extracted item to the source it came from, so a merged item can be traced back later.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis {
  using System.Collections.Generic;

  public class ExtractionRecord<TExtractedPart, TOriginalSource> {
    private readonly IDictionary<TExtractedPart, TOriginalSource> _MergeRecordEntries = new Dictionary<TExtractedPart, TOriginalSource>();


    public void AddEntry(TExtractedPart part, TOriginalSource originalSource) {
      // Throws if the part is already recorded.
      _MergeRecordEntries.Add(part, originalSource);
    }


    public TOriginalSource GetOriginalSource(TExtractedPart part) {
      // Throws KeyNotFoundException for an unrecorded part, so callers can check HasEntry first.
      return _MergeRecordEntries[part];
    }

    public bool HasEntry(TExtractedPart part) {
      return _MergeRecordEntries.ContainsKey(part);
    }
  }
}
