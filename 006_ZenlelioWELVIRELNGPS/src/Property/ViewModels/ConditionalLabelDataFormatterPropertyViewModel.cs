/*
 * Property-grid view model for a label data formatter property that may span several selected
 * targets. Each refresh wraps every target formatter in a condition editor and loads them into a
 * merge list, which decides whether the targets differ and which preview text to show. The run
 * command snapshots clones of all formatters and opens a dialog view model that edits the model
 * through the same editor factory and merge list. If the dialog does not return true, the snapshot
 * is restored. Copy and paste go through the serializable clipboard helper, and the instance
 * resolver from the metadata is created lazily and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.NGPS.Property.DataTemplates;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class ConditionalLabelDataFormatterPropertyViewModel : PropertyViewModelBase<LabelDataFormatter>, IRedirectingViewModel
	{
		public ConditionalLabelDataFormatterPropertyViewModel(IPropertyConnector<LabelDataFormatter> model, IPropertyMetadata metadata = null) : base(model, metadata)
		{
			RunCommand = new RelayCommand(ExecuteRun);
			// Runs once at construction so Preview and HasDifferentValues are set before anything
			// reads them.
			Refresh();
		}

		public ICommand RunCommand { get; }
		private void ExecuteRun()
		{
			var instanceResolver = GetInstanceResolver();
			// Without a resolver no snapshot can be cloned, so the dialog is not opened.
			if (instanceResolver == null)
			{
				return;
			}
			// Clones are taken before the dialog runs because the editors assign new condition
			// arrays to the live formatters, and only these copies let a cancel undo that.
			var storedFormatters = Model.Values.Select(formatter => formatter.Clone(instanceResolver)).ToArray();
			var vm = new ConditionalLabelDataFormatterViewModel(((ConditionalLabelDataFormatterPropertyMetaData)Metadata).LabelDataConditionResolver, CreateLabelDataConditionEditor, Model, _LabelDataConditionsMergeList);
			Messenger.Send(new RequestViewMessage(vm, (result) =>
			{
				// Any result other than true counts as a cancel, and the dialog view model is
				// disposed either way.
				if (result != true)
				{
					Model.Values = storedFormatters;
				}
				vm.Dispose();
			}, true));
		}

		private static readonly IMergeStrategy<LabelDataCondition> MergeStrategy = new DefaultMergeStrategy<LabelDataCondition>(null, true);
		private IPreviewModel _Preview;
		private IInstanceResolver _InstanceResolver;
		private readonly IMergeList<LabelDataCondition> _LabelDataConditionsMergeList = new MergeList<LabelDataCondition>(MergeStrategy);

		/// <summary>
		/// Adapts one formatter's condition list to an element editor. Each change assigns a whole
		/// new array to Conditions rather than only changing the list in place.
		/// </summary>
		private class LabelDataConditionEditor : IElementEditor<LabelDataCondition>
		{
			public LabelDataConditionEditor(LabelDataFormatter formatter, Func<LabelDataCondition, LabelDataCondition> onAddLabelDataCondition)
			{
				// With no callback, added conditions are stored exactly as passed, without
				// cloning.
				_OnAddLabelDataCondition = onAddLabelDataCondition ?? (condition => condition);
				// A null formatter is replaced by a new string formatter, so edits land on that
				// instance and reach no target.
				_Formatter = formatter ?? new StringLabelDataFormatter();
				_Conditions = _Formatter.Conditions;
			}

			public IEnumerator<LabelDataCondition> GetEnumerator()
			{
				return _Conditions.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public void Add(LabelDataCondition condition)
			{
				var c = _OnAddLabelDataCondition(condition);
				_Formatter.Conditions = _Conditions.Append(c).ToArray();
			}

			public void RemoveAt(int index)
			{
				// Drops the element at index, so [a, b, c] with index 1 gives [a, c]; an index out
				// of range keeps every element.
				_Formatter.Conditions = _Conditions.Where((condition, i) => i != index).ToArray();
			}

			public void Move(int oldIndex, int newIndex)
			{
				// Only newIndex is clamped: with 3 conditions, a newIndex of 5 becomes 2.
				newIndex = Math.Min(Count - 1, newIndex);
				var conditions = new List<LabelDataCondition>(_Conditions);
				conditions.Move(oldIndex, newIndex);
				_Formatter.Conditions = conditions.ToArray();
			}

			public LabelDataCondition this[int index]
			{
				get => _Conditions[index];
				set
				{
					// The replacement takes over the existing TargetFormat, which mutates the
					// passed condition, so only the condition changes and not the format it maps
					// to.
					value.TargetFormat = _Conditions[index].TargetFormat;
					_Conditions[index] = value;
					_Formatter.Conditions = _Conditions.ToArray();
				}
			}

			public int Count => _Conditions.Count;

			private readonly Func<LabelDataCondition, LabelDataCondition> _OnAddLabelDataCondition;
			private readonly LabelDataFormatter _Formatter;
			private readonly IList<LabelDataCondition> _Conditions;
		}

		public delegate IElementEditor<LabelDataCondition> EditorCreator(LabelDataFormatter formatter);

		private IInstanceResolver GetInstanceResolver()
		{
			// Caches on first success; if the metadata is another type or the creator returns
			// null, null is returned and creation is tried again on the next call.
			return _InstanceResolver ?? (_InstanceResolver = (Metadata as ConditionalLabelDataFormatterPropertyMetaData)?.InstanceResolverCreator());
		}

		private IElementEditor<LabelDataCondition> CreateLabelDataConditionEditor(LabelDataFormatter formatter)
		{
			Func<LabelDataCondition, LabelDataCondition> onAddLabelDataCondition = null;
			var instanceResolver = GetInstanceResolver();
			if (instanceResolver != null)
			{
				// Each added condition is cloned through the resolver, so every target formatter
				// gets its own copy.
				onAddLabelDataCondition = condition => condition.Clone(instanceResolver);
			}
			return new LabelDataConditionEditor(formatter, onAddLabelDataCondition);
		}

		protected override void RefreshRequested()
		{
			_LabelDataConditionsMergeList.Refresh(Model.Values.Select(CreateLabelDataConditionEditor));
			var targetsCount = Model.Values.Count();
			// Values differ when any merged condition is missing from some target: with 3 targets,
			// a condition found in only 2 gives 2, not 3.
			HasDifferentValues = _LabelDataConditionsMergeList.Any(entry => _LabelDataConditionsMergeList.GetElements(entry).Count() != targetsCount);

			if (HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
			}
			else if (_LabelDataConditionsMergeList.Count == 0)
			{
				Preview = new PreviewModel(ResourceHelper.Get<ConditionalLabelDataFormatterPropertyViewModel>("None"));
			}
			else
			{
				Preview = new PreviewModel(ResourceHelper.Format<ConditionalLabelDataFormatterPropertyViewModel>("Conditions", _LabelDataConditionsMergeList.Count));
			}
		}

		private bool CanCopy(bool performExecute)
		{
			// Copying is offered only while all targets agree; a null value is copied as a new
			// string formatter.
			var copy = !HasDifferentValues;

			if (copy && performExecute)
			{
				SerializableClipboardHelper.Store(Model.Value ?? new StringLabelDataFormatter());
			}

			return copy;
		}

		private bool CanPaste(bool performExecute)
		{
			var paste = SerializableClipboardHelper.HasDataFor<LabelDataFormatter>();

			if (paste && performExecute)
			{
				var data = SerializableClipboardHelper.Get<LabelDataFormatter>(true);
				// If the stored data yields null, the model is left as it was, yet paste is still
				// reported as available.
				if (data != null)
				{
					Model.Value = data;
				}
			}

			return paste;
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(CommandInfo.Rules.ShowCopy, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.ShowPaste, CanPaste));
		}

		public Type RedirectingViewType => typeof(ConditionalLabelDataFormatterWindow);

		public IPreviewModel Preview
		{
			get => _Preview;
			private set => Set(ref _Preview, value);
		}
	}
}
