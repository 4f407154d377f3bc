namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Defines a collection of file extensions which are used in the piWeb framework.
  /// </summary>
  public enum PiWebFileExtension
  {
    /// <summary>
    ///  The file extension for the piWeb database.
    /// </summary>
    Qdb
  }
}
