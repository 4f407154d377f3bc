/*
 * Raw data actions: browse, add, edit or open files.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  public enum RawDataHyperRefActionType
  {
    BrowseFiles,
    AddFiles,
    EditFiles,
    OpenFile
  }
}
