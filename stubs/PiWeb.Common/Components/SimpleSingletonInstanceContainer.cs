// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Components.SimpleSingletonInstanceContainer:
// a small service container. Registered services and singletons are handed out as they are; any other class
// is built through its widest constructor whose parameters the container can supply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.Common.Components
{
	public class SimpleSingletonInstanceContainer : IContainer, IInstanceResolver
	{
		#region members

		private readonly Dictionary<Type, object> _Services = new Dictionary<Type, object>();
		private readonly Dictionary<Type, Type> _Singletons = new Dictionary<Type, Type>();
		private readonly List<object> _CreatedSingletons = new List<object>();
		private readonly object _Lock = new object();

		#endregion

		#region constructors

		public SimpleSingletonInstanceContainer()
		{
			_Services[typeof(IInstanceResolver)] = this;
			_Services[typeof(IContainer)] = this;
		}

		#endregion

		#region methods

		/// <summary>
		/// Registers <paramref name="service"/> under the type <typeparamref name="T"/>; a later registration replaces an earlier one.
		/// </summary>
		public void RegisterService<T>(T service)
		{
			lock (_Lock)
				_Services[typeof(T)] = service;
		}

		/// <summary>
		/// Registers <typeparamref name="TImplementation"/> as the one instance of <typeparamref name="TService"/>, created on first use.
		/// </summary>
		public void RegisterSingleton<TService, TImplementation>() where TImplementation : TService
		{
			lock (_Lock)
			{
				_Services.Remove(typeof(TService));
				_Singletons[typeof(TService)] = typeof(TImplementation);
			}
		}

		public T GetInstance<T>()
		{
			return (T)Resolve(typeof(T));
		}

		public T Resolve<T>()
		{
			return (T)Resolve(typeof(T));
		}

		public object Resolve(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			lock (_Lock)
			{
				if (TryGetRegistered(type, out var instance))
					return instance;

				if (_Singletons.TryGetValue(type, out var implementation))
				{
					instance = Create(implementation);
					_Services[type] = instance;
					_Singletons.Remove(type);
					_CreatedSingletons.Add(instance);
					return instance;
				}
			}

			if (type.IsInterface || type.IsAbstract)
				throw new InvalidOperationException($"No service of type '{type.FullName}' is registered.");

			return Create(type);
		}

		private bool TryGetRegistered(Type type, out object instance)
		{
			if (_Services.TryGetValue(type, out instance))
				return true;

			// A service registered under a more special type also serves its interfaces and base classes.
			foreach (var entry in _Services)
			{
				if (type.IsAssignableFrom(entry.Key) && entry.Value != null)
				{
					instance = entry.Value;
					return true;
				}
			}

			instance = null;
			return false;
		}

		/// <summary>
		/// A type can be resolved when it is registered, or when it is a class that can be built: one of its public
		/// constructors can be filled, or it has a constructor without parameters (as <see cref="Create"/> falls back to).
		/// A type already in <paramref name="building"/> is not built again inside itself.
		/// </summary>
		private bool CanResolve(Type type, HashSet<Type> building)
		{
			if (CanResolveRegistered(type))
				return true;

			if (type.IsInterface || type.IsAbstract || type.IsPrimitive || type == typeof(string) || type.IsValueType || type.IsArray || !building.Add(type))
				return false;

			try
			{
				return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					|| type.GetConstructors().Any(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, building)));
			}
			finally
			{
				building.Remove(type);
			}
		}

		private object Create(Type type)
		{
			var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToArray();

			foreach (var constructor in constructors)
			{
				var parameters = constructor.GetParameters();
				if (!parameters.All(p => p.HasDefaultValue || CanResolve(p.ParameterType, new HashSet<Type> { type })))
					continue;

				var arguments = parameters
					.Select(p => p.HasDefaultValue && !CanResolveRegistered(p.ParameterType) ? p.DefaultValue : Resolve(p.ParameterType))
					.ToArray();
				return constructor.Invoke(arguments);
			}

			return Activator.CreateInstance(type, true);
		}

		private bool CanResolveRegistered(Type type)
		{
			lock (_Lock)
				return _Services.ContainsKey(type) || _Singletons.ContainsKey(type) || _Services.Keys.Any(type.IsAssignableFrom);
		}

		/// <summary>
		/// Disposes the singletons that the container created itself; registered services belong to their owners.
		/// </summary>
		public void Dispose()
		{
			List<IDisposable> disposables;
			lock (_Lock)
			{
				disposables = _CreatedSingletons.OfType<IDisposable>().ToList();
				_CreatedSingletons.Clear();
				_Services.Clear();
				_Singletons.Clear();
			}

			foreach (var disposable in disposables)
				disposable.Dispose();
		}

		#endregion
	}
}
