/*
 * Describes which provider type a system variable context needs and creates it on demand.
 * GetProvider resolves the type through the given resolver on the first call, runs Init on that
 * instance and caches it. Later calls return the cached provider without resolving it again. The
 * generic subclass fixes the type to T and forwards Init to a typed Initialize.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public abstract class SystemVarDataProviderDefinition
    {
        private readonly Type _SystemVarDataProviderType;
        private ISystemVarDataProvider _Provider;

        protected abstract void Init(ISystemVarDataProvider instance);

        internal SystemVarDataProviderDefinition(Type type)
        {
            _SystemVarDataProviderType = type;
        }

        internal ISystemVarDataProvider GetProvider(IInstanceResolver instanceResolver)
        {
            // Init therefore runs only on the first resolution, not on every call.
            if (_Provider != null)
            {
                return _Provider;
            }

            _Provider = (ISystemVarDataProvider) instanceResolver.Resolve(_SystemVarDataProviderType);

            Init(_Provider);

            return _Provider;
        }
    }

    public abstract class SystemVarDataProviderDefinition<T> : SystemVarDataProviderDefinition where T : ISystemVarDataProvider
    {
        protected abstract void Initialize(T instance);

        protected SystemVarDataProviderDefinition() : base(typeof(T)) { }

        /// <summary>
        /// Sealed, so subclasses set up the provider only through the typed Initialize.
        /// </summary>
        protected sealed override void Init(ISystemVarDataProvider instance)
        {
            Initialize((T) instance);
        }
    }
}
