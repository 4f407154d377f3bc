using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    /// <summary>
    /// Monitors the writable system variables of a collection and reports their changes.
    /// </summary>
    internal sealed class SystemVarMonitor : ISystemVarMonitor
    {
        /// <summary>
        /// Monitors the writable system variables of the collection it was given; Refresh must be
        /// called to pick up variables added to it later.
        /// </summary>
        private readonly ISystemVarCollection _SystemVarCollection;
        private IDisposable _Observations;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemVarMonitor"/> class.
        /// </summary>
        /// <param name="systemVarCollection">The system var collection.</param>
        /// <exception cref="ArgumentNullException">systemVarCollection</exception>
        public SystemVarMonitor(ISystemVarCollection systemVarCollection)
        {
            _SystemVarCollection = systemVarCollection ?? throw new ArgumentNullException("systemVarCollection");
            Refresh();
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Locks on the instance so concurrent refreshes do not both dispose and replace the
            // observations. Dispose does not take this lock.
            lock (this)
            {
                // Old subscriptions are removed before new ones are made, so a variable is never
                // reported twice after a refresh.
                _Observations?.Dispose();
                _Observations = InitializeObservables(_SystemVarCollection);
            }
        }

        /// <summary>
        /// Initializes the observables.
        /// </summary>
        /// <param name="systemVarCollection">The system var collection.</param>
        /// <returns>IDisposable.</returns>
        private IDisposable InitializeObservables(ISystemVarCollection systemVarCollection)
        {
            var registry = new HandlerRegistry();

            foreach (var systemVar in systemVarCollection)
            {
                // Only writable variables have a Changed event; read-only ones are never reported.
                if (systemVar is IWritableSystemVar writeableSystemVar)
                {
                    registry.Attach(writeableSystemVar, systemVar, RaiseChangeEvent); 
                }
            }

            return registry;
        }

        /// <summary>
        /// Keeps every subscription so one Dispose detaches all of them at once.
        /// </summary>
        private class HandlerRegistry : IDisposable
        {
            private readonly List<RegistryItem> _Registry = new List<RegistryItem>();

            public void Attach(IWritableSystemVar eventSource, SystemVar systemVar, Action<SystemVar> handler)
            {
                _Registry.Add(new RegistryItem(eventSource, systemVar, handler));
            }

            public void Dispose()
            {
                _Registry.ForEach(ri => ri.Dispose());
            }

            private class RegistryItem : IDisposable
            {
                private readonly IWritableSystemVar _EventSource;
                private readonly SystemVar _SystemVar;
                private readonly Action<SystemVar> _Handler;

                public RegistryItem(IWritableSystemVar eventSource, SystemVar systemVar, Action<SystemVar> handler)
                {
                    _EventSource = eventSource;
                    _SystemVar = systemVar;
                    _Handler = handler;

                    // The subscription lives until Dispose; until then the variable holds a
                    // reference to this item and through it to the monitor.
                    _EventSource.Changed += OnEventSourceOnChanged;
                }

                public void Dispose()
                {
                    _EventSource.Changed -= OnEventSourceOnChanged;
                }

                private void OnEventSourceOnChanged(object sender, EventArgs e)
                {
                    // Passes the SystemVar captured at attach time, not the event sender.
                    _Handler.Invoke(_SystemVar);
                }
            }
        }

        /// <summary>
        /// Triggers the change event.
        /// </summary>
        /// <param name="systemVar">The system variable.</param>
        private void RaiseChangeEvent(SystemVar systemVar)
        {
            // The sender is always null; listeners must read the variable from the event args.
            SystemVarChanged?.Invoke(null, new SystemVarChangedEventArgs(systemVar));
        }

        /// <summary>
        /// Releases all references that the system variables have.
        /// </summary>
        public void Dispose()
        {
            _Observations?.Dispose();
        }

        /// <summary>
        /// Will be triggered when the value of a system variable is changed. 
        /// </summary>
        public event EventHandler<SystemVarChangedEventArgs> SystemVarChanged;
    }
}
