using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
	/// <summary>
	/// This <see cref="IGenericDataBindingService"/> provides the <see cref="DataBinding"/> of a specified <see cref="PageID"/>, if present.
	/// </summary>
	public class GenericDataBindingService : IGenericDataBindingService, IDisposable
	{
		private readonly IInstanceResolver _InstanceResolver;
		private readonly IReadOnlyPageCollection _Pages;
		private readonly IGenericDataBindingSettings _GenericDataBindingSettings;
		/// <summary>
		/// Keyed by base page ID, so pages that share a base page also share one working copy.
		/// </summary>
		private readonly Dictionary<PageID, DataBindingMonitor> _PageDataBindings = new Dictionary<PageID, DataBindingMonitor>();
		private readonly Object _SyncObject = new Object();
		/// <summary>
		/// Null until the first AllPages lookup or an explicit set. Once filled, every page gets
		/// this same binding.
		/// </summary>
		private DataBinding.DataBinding _GlobalGenericDataBinding;

		/// <summary>
		/// Creates an instance of <see cref="GenericDataBindingService"/>.
		/// </summary>
		/// <param name="instanceResolver"> The instance resolver for clone. </param>
		/// <param name="pages"> The <see cref="IReadOnlyPageCollection"/> where to get the pages from. </param>
		/// <param name="genericDataBindingSettings"> The settings influencing the behaviour of this service. </param>
		/// <exception cref="ArgumentNullException"> Thrown when one of the parameters is <see langword="null"/>. </exception>
		public GenericDataBindingService(IInstanceResolver instanceResolver, IReadOnlyPageCollection pages, IGenericDataBindingSettings genericDataBindingSettings)
		{
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
			_Pages = pages ?? throw new ArgumentNullException(nameof(pages));
			_GenericDataBindingSettings = genericDataBindingSettings ?? throw new ArgumentNullException(nameof(genericDataBindingSettings));
		}

		/// <summary>
		///  Raised when the <see cref="DataBinding"/> has been changed.
		///  The <see cref="DataBinding"/> may have been changed when a new dataBinding has been added, removed or when the current is no longer valid.
		/// </summary>
		public event EventHandler<GenericDataBindingChangedEventArgs> GenericDataBindingChanged;

		/// <summary>
		/// Resets this service.
		/// </summary>
		public void Reset()
		{
			// Nothing is raised here. The next lookup rebuilds the working copies from the pages.
			ClearAllPageDataBindings();
			ClearGlobalDataBinding();
		}

		/// <summary>
		/// Sets the <see cref="DataBinding"/> which is returned when calling <see cref="GetGenericDataBinding"/> with a <see cref="GenericDataBindingScope.AllPages"/> scope.
		/// </summary>
		/// <param name="dataBinding"> The new <see cref="DataBinding"/>. </param>
		/// <exception cref="ArgumentNullException"> Thrown when <paramref name="dataBinding"/> is <see langword="null"/>. </exception>
		protected void SetGlobalDataBindingForPage([JetBrains.Annotations.NotNull] DataBinding.DataBinding dataBinding)
		{
			if (dataBinding == null) throw new ArgumentNullException(nameof(dataBinding));

			SetGlobalDataBindingInternal(dataBinding);
		}

		/// <summary>
		/// Sets the <see cref="DataBinding"/> which is returned when calling <see cref="GetGenericDataBinding"/> with a <see cref="GenericDataBindingScope.CurrentPage"/> scope and the specified <see cref="PageID"/>.
		/// </summary>
		/// <param name="pageId"> The <see cref="PageID"/> where the <paramref name="dataBinding"/> belongs to. </param>
		/// <param name="dataBinding"> The new <see cref="DataBinding"/> belonging to the specified <paramref name="pageId"/>. </param>
		/// <exception cref="ArgumentNullException"> Thrown when <paramref name="dataBinding"/> is <see langword="null"/>. </exception>
		protected void SetDataBindingForPage(PageID pageId, [JetBrains.Annotations.NotNull] DataBinding.DataBinding dataBinding)
		{
			if (dataBinding == null) throw new ArgumentNullException(nameof(dataBinding));

			SetDataBindingForPageInternal(pageId, dataBinding);
		}

		/// <summary>
		/// Removes the generic data binding for the specified <see cref="PageID"/>.
		/// </summary>
		/// <param name="pageId"> The <see cref="PageID"/>. </param>
		protected void RemoveDataBindingForPage(PageID pageId)
		{
			lock (_SyncObject)
			{
				// An unknown page ID is ignored.
				if (!_PageDataBindings.TryGetValue(pageId, out DataBindingMonitor dataBinding)) return;

				dataBinding.DataBindingChanged -= OnPageDataBindingChanged;
				dataBinding.Dispose();
				_PageDataBindings.Remove(pageId);
			}
		}

		/// <summary>
		/// Removes all generic data bindings belonging to a page.
		/// </summary>
		protected void ClearAllPageDataBindings()
		{
			lock (_SyncObject)
			{
				foreach (var dataBindingMonitor in _PageDataBindings.Values)
				{
					dataBindingMonitor.DataBindingChanged -= OnPageDataBindingChanged;
					dataBindingMonitor.Dispose();
				}

				// Cleared only after every monitor has been detached, so no removed copy can still
				// raise the event.
				_PageDataBindings.Clear();
			}
		}

		/// <summary>
		/// Raises the <see cref="GenericDataBindingChanged"/> event with the specified <see cref="GenericDataBindingChangedEventArgs"/>
		/// </summary>
		/// <param name="e"> The arguments of the event. </param>
		protected void RaiseChangedEvent(GenericDataBindingChangedEventArgs e)
		{
			GenericDataBindingChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Deletes the global data binding.
		/// </summary>
		protected void ClearGlobalDataBinding()
		{
			if (_GlobalGenericDataBinding == null) return;

			_GlobalGenericDataBinding.Changed -= OnGlobalDataBindingChanged;
			_GlobalGenericDataBinding = null;
		}

		/// <summary>
		///  Dispose unmanaged and managed resources used by this instance.
		/// </summary>
		/// <param name="disposing"> Only when <c>true</c> will free also managed resources. </param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ClearGlobalDataBinding();
				ClearAllPageDataBindings();
			}
		}

		private DataBinding.DataBinding GetDataBindingForSpecificPage(PageID pageId)
		{
			// Maps to the base page before any lookup or storage. Requires the page to exist,
			// which GetGenericDataBinding checks first.
			pageId = _Pages[pageId].GetBasePage().ID;

			// The lookup takes the lock, as the dictionary is not safe for concurrent reads and
			// writes, so an entry stored meanwhile by another caller is reused rather than replaced.
			lock (_SyncObject)
			{
				if (_PageDataBindings.TryGetValue(pageId, out DataBindingMonitor dataBinding)) return dataBinding.DataBinding;

				var pageGenericDataBinding = GetGenericDataBindingForPageId(pageId);

				// When the base page has no generic elements, nothing is cached and the next call
				// looks again.
				return pageGenericDataBinding == null ? null : SetDataBindingForPageInternal(pageId, pageGenericDataBinding);
			}
		}

		private DataBinding.DataBinding SetDataBindingForPageInternal(PageID pageId, DataBinding.DataBinding dataBinding)
		{
			// The stored and returned binding is the result of CreateClone, never the instance
			// passed in. Cloning runs outside the lock.
			dataBinding = CreateClone(dataBinding);

			lock (_SyncObject)
			{
				// The old monitor is detached and disposed first, so it can no longer raise
				// changes for this page.
				if (_PageDataBindings.TryGetValue(pageId, out DataBindingMonitor oldBinding))
				{
					oldBinding.DataBindingChanged -= OnPageDataBindingChanged;
					oldBinding.Dispose();
				}

				var newBinding = new DataBindingMonitor(pageId, dataBinding);
				_PageDataBindings[pageId] = newBinding;
				newBinding.DataBindingChanged += OnPageDataBindingChanged;
			}

			return dataBinding;
		}

		/// <summary>
		/// The page ID matters only for the first lookup, where it picks the seeding page. Later
		/// calls return the same binding for every page.
		/// </summary>
		private DataBinding.DataBinding GetGlobalDataBinding(PageID pageId)
		{
			if (_GlobalGenericDataBinding != null) return _GlobalGenericDataBinding;

			lock (_SyncObject)
			{
				if (_GlobalGenericDataBinding != null) return _GlobalGenericDataBinding;

				pageId = _Pages[pageId].GetBasePage().ID;
				// Falls back to another page's binding when the base page has no generic elements.
				var pageGenericDataBinding = GetGenericDataBindingForPageId(pageId) ?? GetAnyGenericDataBinding();

				return pageGenericDataBinding == null ? null : SetGlobalDataBindingInternal(pageGenericDataBinding);
			}
		}

		private DataBinding.DataBinding SetGlobalDataBindingInternal(DataBinding.DataBinding dataBinding)
		{
			dataBinding = CreateClone(dataBinding);

			lock (_SyncObject)
			{
				// The previous global binding must stop raising changes before it is replaced.
				if (_GlobalGenericDataBinding != null) _GlobalGenericDataBinding.Changed -= OnGlobalDataBindingChanged;

				_GlobalGenericDataBinding = dataBinding;
				_GlobalGenericDataBinding.Changed += OnGlobalDataBindingChanged;
			}

			return dataBinding;
		}

		private void OnPageDataBindingChanged(PageID pageId)
		{
			RaiseChangedEvent(new GenericDataBindingChangedEventArgs(pageId));
		}

		private void OnGlobalDataBindingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A null page ID in the arguments marks a change to the global binding.
			RaiseChangedEvent(new GenericDataBindingChangedEventArgs(null));
		}

		private DataBinding.DataBinding CreateClone(DataBinding.DataBinding dataBinding)
		{
			return InMemorySnapshot.Clone(dataBinding, _InstanceResolver);
		}

		private DataBinding.DataBinding GetGenericDataBindingForPageId(PageID pageId)
		{
			if (_Pages.Contains(pageId))
			{
				var page = _Pages[pageId];
				if (page.HasGenericElements()) return page.GetGenericDataBinding();
			}

			return null;
		}

		private DataBinding.DataBinding GetAnyGenericDataBinding()
		{
			// Generated and master pages are skipped. The first match in collection order wins.
			var page = _Pages.FirstOrDefault(p => !(p is GeneratedPage || p is MasterPage) && p.HasGenericElements());

			return page?.GetGenericDataBinding();
		}

		/// <summary>
		/// Relays the Changed event of one page's working copy together with its page ID, which the
		/// event arguments do not carry.
		/// </summary>
		private sealed class DataBindingMonitor : IDisposable
		{
			private readonly PageID _PageId;
			public event Action<PageID> DataBindingChanged;

			public DataBindingMonitor(PageID pageId, DataBinding.DataBinding dataBinding)
			{
				_PageId = pageId;
				DataBinding = dataBinding;
				DataBinding.Changed += OnDataBindingChanged;
			}

			public DataBinding.DataBinding DataBinding { get; }

			private void OnDataBindingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				DataBindingChanged?.Invoke(_PageId);
			}

			public void Dispose()
			{
				// Detaches from the binding. After this, the monitor raises nothing.
				DataBinding.Changed -= OnDataBindingChanged;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <inheritdoc/>
		public DataBinding.DataBinding GetGenericDataBinding(PageID pageId)
		{
			// Returns null for unknown pages, before the indexer lookups below can run.
			if (!_Pages.Contains(pageId)) return null;

			DataBinding.DataBinding genericDataBinding = null;
			// A scope other than these two yields null.
			switch (_GenericDataBindingSettings.Scope)
			{
				case GenericDataBindingScope.CurrentPage:
					genericDataBinding = GetDataBindingForSpecificPage(pageId);
					break;

				case GenericDataBindingScope.AllPages:
					genericDataBinding = GetGlobalDataBinding(pageId);
					break;
			}

			return genericDataBinding;
		}
	}
}
