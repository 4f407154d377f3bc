/*
 * Choices for resolving a paste conflict: skip, replace or rename.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public enum PasteConflictSolution
  {
    Skip,
    Replace,
    Rename
  }
}
