// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EditorSet: the entries of a grid, made
// from editor descriptors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class EditorSet : IReadOnlyList<EditorViewModel>
	{
		[Flags]
		public enum Options
		{
			None = 0,
			/// <summary>Only the first level: no entries for children.</summary>
			FirstOnly = 1,
			/// <summary>Leaves out the descriptors whose entry type is None.</summary>
			ExcludedByDefault = 2,
			/// <summary>Leaves out the descriptors that are not visible.</summary>
			Visible = 4
		}

		private readonly List<EditorViewModel> _Editors;

		/// <param name="creator">Makes the entry of a descriptor from the default entry; null keeps the default entry.</param>
		public EditorSet(IEnumerable<EditorDescriptor> descriptors, Options options = Options.None, Func<EditorDescriptor, EditorViewModel, EditorViewModel> creator = null)
		{
			_Editors = Make(descriptors, options, creator);
		}

		public int Count => _Editors.Count;

		public EditorViewModel this[int index] => _Editors[index];

		/// <summary>Reads the values of all entries again.</summary>
		public void Notify()
		{
			foreach (var editor in All(_Editors))
				editor.Presenter?.Refresh();
		}

		public IEnumerator<EditorViewModel> GetEnumerator()
		{
			return _Editors.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private static List<EditorViewModel> Make(IEnumerable<EditorDescriptor> descriptors, Options options, Func<EditorDescriptor, EditorViewModel, EditorViewModel> creator)
		{
			var editors = new List<EditorViewModel>();
			foreach (var descriptor in descriptors ?? Enumerable.Empty<EditorDescriptor>())
			{
				if (options.HasFlag(Options.Visible) && !descriptor.IsVisible)
					continue;

				if (options.HasFlag(Options.ExcludedByDefault) && descriptor.EditorProperties.EntryType == EditorPropertyEntryType.None)
					continue;

				var editor = new EditorViewModel(descriptor);
				editor = creator?.Invoke(descriptor, editor) ?? editor;

				if (!options.HasFlag(Options.FirstOnly) && descriptor.Children != null)
					editor.Children = Make(descriptor.Children, options, creator);

				editors.Add(editor);
			}

			return editors;
		}

		private static IEnumerable<EditorViewModel> All(IEnumerable<EditorViewModel> editors)
		{
			return editors.SelectMany(editor => new[] { editor }.Concat(All(editor.Children)));
		}
	}
}
