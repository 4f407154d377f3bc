// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.PropertyViewModelCommonBase and
// PropertyViewModelCommonBase<TConnector>: the base of the editors of the property grid. An editor reads the values
// of its connector on Refresh and follows the changes of the connector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public abstract class PropertyViewModelCommonBase : ViewModelBase, IFilterable
	{
		private readonly List<CommandInfo> _RegisteredCommands = new List<CommandInfo>();
		private bool _HasDifferentValues;
		private EditorInfo _EditorInfo;
		private string _Filter;
		private bool _IsFilterMatching;

		protected PropertyViewModelCommonBase(IPropertyConnector connector, IPropertyMetadata metadata)
		{
			Connector = connector;
			Metadata = metadata;

			if (connector != null)
				connector.PropertyChanged += OnConnectorPropertyChanged;
		}

		/// <summary>The connector of the edited property.</summary>
		public IPropertyConnector Connector { get; }

		public IPropertyMetadata Metadata { get; }

		/// <summary>True when the edited objects hold different values.</summary>
		public bool HasDifferentValues
		{
			get => _HasDifferentValues;
			protected set => Set(ref _HasDifferentValues, value);
		}

		/// <summary>A hint or warning shown beside the editor; null for none.</summary>
		public EditorInfo EditorInfo
		{
			get => _EditorInfo;
			protected set => Set(ref _EditorInfo, value);
		}

		/// <summary>True while <see cref="Refresh"/> reads the values.</summary>
		public bool IsRefreshing { get; private set; }

		/// <summary>The search text of the grid; the editor tells through <see cref="IsFilterMatching"/> whether it matches.</summary>
		public string Filter
		{
			get => _Filter;
			set
			{
				if (Set(ref _Filter, value))
					IsFilterMatching = !string.IsNullOrEmpty(value) && FilteringRequested(value);
			}
		}

		public bool IsFilterMatching
		{
			get => _IsFilterMatching;
			private set => Set(ref _IsFilterMatching, value);
		}

		/// <summary>The context commands of the editor.</summary>
		public IReadOnlyList<CommandInfo> Commands
		{
			get
			{
				var commands = new List<CommandInfo>(_RegisteredCommands);
				CommandsRequested(commands);
				return commands;
			}
		}

		/// <summary>Reads the values of the edited objects again.</summary>
		public void Refresh()
		{
			if (IsRefreshing)
				return;

			IsRefreshing = true;
			try
			{
				RefreshRequested();
			}
			finally
			{
				IsRefreshing = false;
			}
		}

		/// <summary>Adds copy and paste commands; each function is called with false to ask and with true to run.</summary>
		public void RegisterCopyPasteActions(Func<bool, bool> copy, Func<bool, bool> paste)
		{
			_RegisteredCommands.Add(new CommandInfo(CommandInfo.Rules.Copy, copy));
			_RegisteredCommands.Add(new CommandInfo(CommandInfo.Rules.Paste, paste));
		}

		protected virtual void RefreshRequested()
		{
		}

		protected virtual void CommandsRequested(IList<CommandInfo> commands)
		{
		}

		/// <summary>True when the editor matches the search text.</summary>
		protected virtual bool FilteringRequested(string filter)
		{
			return false;
		}

		/// <summary>Passes the search text to the given parts (editors, previews, texts, lists of them); true when one of them matches.</summary>
		protected bool CheckForFilter(string filter, params object[] items)
		{
			var matching = false;
			foreach (var item in items ?? new object[0])
			{
				switch (item)
				{
					case null:
						break;
					case string text:
						matching |= !string.IsNullOrEmpty(filter) && text.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
						break;
					case EditorViewModel editor:
						matching |= CheckForFilter(filter, editor.Name, editor.Presenter);
						break;
					case IFilterable filterable:
						filterable.Filter = filter;
						matching |= filterable.IsFilterMatching;
						break;
					case IEnumerable list:
						foreach (var entry in list)
							matching |= CheckForFilter(filter, entry);
						break;
				}
			}

			return matching;
		}

		/// <summary>Sets the field and raises PropertyChanged when the value differs; true when it did.</summary>
		protected bool Update<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			return Set(ref field, value, propertyName);
		}

		private void OnConnectorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Refresh();
		}
	}

	public abstract class PropertyViewModelCommonBase<TConnector> : PropertyViewModelCommonBase where TConnector : class, IPropertyConnector
	{
		protected PropertyViewModelCommonBase(TConnector model, IPropertyMetadata metadata)
			: base(model, metadata)
		{
			Model = model;
		}

		public TConnector Model { get; }
	}
}
