/*
 * Page filter actions: interactive, add or remove names, groups or tags, and resets.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
  public enum PageFilterHyperRefActionType
  {
    Interactive,
    AddFilteredName,
    RemoveFilteredName,
    AddFilteredGroup,
    RemoveFilteredGroup,
    AddFilteredTag,
    RemoveFilteredTag,
    ResetFilter,
    ResetFilterToDefault
  }
}
