// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorDescriptor: one editor that the parser made
// from a property descriptor: its texts, its connector and the type of its presenter.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class EditorDescriptor
	{
		private readonly PropertyParser _Parser;
		private readonly Type _PresenterType;
		private readonly bool _IsGroup;
		private IReadOnlyList<EditorDescriptor> _Children;
		private bool _ChildrenRead;

		internal EditorDescriptor(PropertyParser parser, string invariantName, PropertyDescriptor descriptor, IPropertyConnector model, IReadOnlyList<EditorDescriptor> members)
		{
			_Parser = parser;
			InvariantName = invariantName;
			Name = descriptor.Name;
			Description = descriptor.Description;
			Category = descriptor.Category;
			EditorProperties = descriptor.EditorProperties ?? new EditorPropertyAttribute();
			Metadata = descriptor.Metadata;
			IsVisible = descriptor.IsVisible;
			// A group is no style of its own; its members are.
			IsStyleProperty = descriptor.IsStyleProperty && members == null;
			Model = model;
			_PresenterType = EditorProperties.PresenterType;

			if (members != null)
			{
				_IsGroup = true;
				_Children = members;
				_ChildrenRead = true;
			}
		}

		/// <summary>An editor of the connector with the given texts, made without a descriptor.</summary>
		internal EditorDescriptor(IPropertyConnector model, string name, string description)
		{
			InvariantName = model?.Name ?? name;
			Name = name;
			Description = description;
			EditorProperties = new EditorPropertyAttribute();
			IsVisible = true;
			Model = model;
			_ChildrenRead = true;
		}

		/// <summary>The key of the descriptor, not localized.</summary>
		public string InvariantName { get; }

		public string Name { get; }

		public string Description { get; }

		public PropertyCategory Category { get; }

		public EditorPropertyAttribute EditorProperties { get; }

		public int Position => EditorProperties.Position;

		public IPropertyMetadata Metadata { get; }

		public bool IsVisible { get; }

		public bool IsStyleProperty { get; }

		/// <summary>The connector of the edited property.</summary>
		public IPropertyConnector Model { get; }

		/// <summary>The type of the view model that edits the property; null for a group that only holds its members.</summary>
		public Type PresenterType => _PresenterType ?? (_IsGroup ? null : _Parser?.FindPresenter(Model.ConnectorType));

		/// <summary>The editors of the members of a composite entry, or of the editor properties of the edited value; null when there are none.</summary>
		public IReadOnlyList<EditorDescriptor> Children
		{
			get
			{
				if (!_ChildrenRead)
				{
					_ChildrenRead = true;
					if (_Parser != null && !PropertyParser.IsSimple(Model.ConnectorType))
					{
						var children = _Parser.MakeEditorsFromProperties(Model).ToList();
						_Children = children.Count > 0 ? children : null;
					}
				}

				return _Children;
			}
		}

		/// <summary>Makes the view model that edits the property; null when there is no presenter type.</summary>
		public PropertyViewModelCommonBase CreatePresenter()
		{
			var type = PresenterType;
			if (type == null)
				return null;

			foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
			{
				var parameters = constructor.GetParameters();
				if (parameters.Length == 0 || !typeof(IPropertyConnector).IsAssignableFrom(parameters[0].ParameterType))
					continue;

				if (parameters.Skip(1).Any(p => !p.IsOptional && !typeof(IPropertyMetadata).IsAssignableFrom(p.ParameterType)))
					continue;

				var connector = Adapt(parameters[0].ParameterType);
				if (connector == null)
					continue;

				var arguments = new object[parameters.Length];
				arguments[0] = connector;
				for (var i = 1; i < parameters.Length; i++)
				{
					arguments[i] = parameters[i].ParameterType.IsInstanceOfType(Metadata) ? Metadata
						: parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
				}

				return (PropertyViewModelCommonBase)constructor.Invoke(arguments);
			}

			throw new MissingMethodException(type.FullName, "ctor(IPropertyConnector, IPropertyMetadata)");
		}

		/// <summary>The connector as the given connector type, or null if it cannot be one.</summary>
		private IPropertyConnector Adapt(Type connectorType)
		{
			if (connectorType.IsInstanceOfType(Model))
				return Model;

			if (connectorType.IsGenericType && connectorType.GetGenericTypeDefinition() == typeof(IPropertyConnector<>))
			{
				var valueType = connectorType.GetGenericArguments()[0];
				if (valueType.IsAssignableFrom(Model.ConnectorType))
					return TypedPropertyConnector.From(valueType, Model);
			}

			return null;
		}
	}
}
