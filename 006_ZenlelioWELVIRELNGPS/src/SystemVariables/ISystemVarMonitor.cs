using System;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
  /// <summary>
  /// Decribes objects implementing change communication with runtime evaluators.
  /// </summary>
  public interface ISystemVarMonitor
  {
    /// <summary>
    /// Invokes all <see cref="SystemVarChangedEventHandler"/> registered.
    /// </summary>
    event EventHandler<SystemVarChangedEventArgs> SystemVarChanged;
  }
}
