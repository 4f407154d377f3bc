/*
 * View model for one node of an expression preview tree. Each node carries a name, a kind, a value
 * text with its value kind and an optional range, and it holds its child nodes. Every property
 * setter goes through the base class Set method.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
	public class ExpressionPreviewTreeItemViewModel : ViewModelBase
	{
		#region Construction

		public ExpressionPreviewTreeItemViewModel()
		{
		}

		#endregion

		#region Properties

		public String Name
		{
			get => this._Name;
			set => this.Set( ref this._Name, value );
		}

		private String _Name;

		/// <summary>
		/// The collection is created once and never replaced, so the tree changes only through
		/// adding or removing items in it.
		/// </summary>
		public ObservableCollection<ExpressionPreviewTreeItemViewModel> Children { get; } = new ObservableCollection<ExpressionPreviewTreeItemViewModel>();

		public NodeKind Kind
		{
			get => this._Kind;
			set => this.Set( ref this._Kind, value );
		}

		private NodeKind _Kind;

		public string Value
		{
			get => this._Value;
			set => this.Set( ref this._Value, value );
		}

		private String _Value;

		public NodeValueKind ValueKind
		{
			get => this._ValueKind;
			set => this.Set( ref this._ValueKind, value );
		}

		private NodeValueKind _ValueKind;

		public Range? Range
		{
			get => this._Range;
			set => this.Set( ref this._Range, value );
		}

		private Range? _Range;

		#endregion

		#region Nested Enums

		/// <summary>
		/// How a node is shown: as a plain node, an operation, a function or an if-then-else.
		/// </summary>
		public enum NodeKind
		{
			Normal,
			Operation,
			Function,
			IfThenElse
		}

		/// <summary>
		/// What kind of value the node's Value text shows, including null and error results.
		/// </summary>
		public enum NodeValueKind
		{
			Normal,
			Number,
			String,
			Null,
			Error
		}

		#endregion
	}
}
