using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
  /// <summary>
  /// Describes a delegate invoked after performing an undoable action.
  /// </summary>
  /// <param name="text">Provides a text describing the action being commited. See <see cref="UndoRedo.OperationTitle"/>.</param>
  /// <param name="commit">Whether the action succeeded.</param>
  /// <param name="selectedElements">All selected element before action was performed. Used to restore states while undo/redo.</param>
  public delegate void PostActionEventHandler(string text, bool commit, ElementID[] selectedElements);

  /// <summary>
  /// Describes a delegate invoked before performing an undoable action.
  /// </summary>
  /// <param name="text">Provides a text describing the action being performed. See <see cref="UndoRedo.OperationTitle"/>.</param>
  /// <param name="hint">Provides a hint about what's going to happen.</param>
  /// <param name="selectedElements">All selected element at the time when operation is performed. Used to restore states in undo/redo.</param>
  public delegate void PreActionEventHandler(string text, UndoRedoHint hint, ElementID[] selectedElements);

  /// <summary>
  /// Used by the UndoRedoController to determine which objects haven been changed pre- or post-operation.
  /// </summary>
  public enum UndoRedoHint
  {
    /// <summary>
    /// No hint has been provided, the UndoRedoController should play safe and track all objects.
    /// </summary>
    None,
    /// <summary>
    /// Only a list of the selected objects have been provided. The UndoRedoController only has to monitor changes for these elements.
    /// </summary>
    SingleElements,
    /// <summary>
    /// A list of the selected object's parents have been provided. The UndoRedoController only has to monitor changes in these neighborhoods.
    /// </summary>
    ParentContainer,
    /// <summary>
    /// A list of the selected objects has been provided, and the action also changes objects outside of them.
    /// The UndoRedoController has to monitor these elements and the global state.
    /// </summary>
    SingleElementsAndGlobal = 3,
    /// <summary>
    /// A list of all loaded pages has been provided. The UndoRedoController only has to monitor these pages.
    /// </summary>
    WholePage = 4
  }
}
