/*
 * Exposes a private, initially empty SystemVarCollection through ISystemVarCollection and
 * enumeration, forwarding each call to it unchanged, so lookups by name, by name and parameter
 * count, and of default variables behave exactly as that collection's do.
 */
using System.Collections;
using System.Collections.Generic;

using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS
{
    public class UserdefinedSystemVarsCollection : ISystemVarCollection, IEnumerable<SystemVar>
    {
        #region Public interface implementation

        /// <summary>
        /// Adds with no checks of its own; duplicates are handled however the inner collection
        /// handles them.
        /// </summary>
        public void Add(SystemVar var)
        {
            _SystemVariables.Add(var);
        }

        public void Clear()
        {
            _SystemVariables.Clear();
        }

        public IEnumerable<SystemVar> DefaultVariables
        {
            get
            {
                return _SystemVariables.DefaultVariables;
            }
        }

        public IList<SystemVar> GetVariables(string name)
        {
            return _SystemVariables.GetVariables(name);
        }

        public SystemVar GetAnyVariable(string name)
        {
            return _SystemVariables.GetAnyVariable(name);
        }

        public SystemVar GetVariable(string name, int paramCount)
        {
            return _SystemVariables.GetVariable(name, paramCount);
        }

        public IEnumerator<SystemVar> GetEnumerator()
        {
            return _SystemVariables.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator is taken through the inner collection's IEnumerable
        /// interface.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_SystemVariables).GetEnumerator();
        }

        #endregion

        #region Private members

        private readonly SystemVarCollection _SystemVariables = new SystemVarCollection();

        #endregion
    }
}
