// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyParser: reads the editor properties of
// the edited objects from their attributes, lets the objects adjust the descriptors (IPropertyAdjust) and makes one
// editor, with its connector, per descriptor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class PropertyParser
	{
		/// <summary>The WPF color, named so that reading descriptors needs no WPF at run time.</summary>
		private const string ColorTypeName = "System.Windows.Media.Color";

		private readonly Dictionary<Type, Type> _Editors = new Dictionary<Type, Type>();

		/// <summary>Edits the values of <paramref name="valueType"/> with <paramref name="presenterType"/> where the descriptor names no presenter.</summary>
		public void AddEditor(Type valueType, Type presenterType)
		{
			_Editors[valueType] = presenterType;
		}

		/// <summary>The editors of an object, or of the values of a connector, in the order of their positions.</summary>
		public IEnumerable<EditorDescriptor> MakeEditorsFromProperties(object source)
		{
			var parent = source as IPropertyConnector ?? new ObjectWrapperPropertyConnector<object>(source);
			var descriptors = ReadDescriptors(parent);

			// The members of a composite entry are edited there, not on their own.
			var members = new HashSet<string>(descriptors.Values
				.Select(descriptor => descriptor.EditorProperties)
				.OfType<CompositeEditorPropertyAttribute>()
				.SelectMany(composite => composite.Properties ?? new string[0]));

			var editors = new List<EditorDescriptor>();
			foreach (var pair in descriptors)
			{
				if (members.Contains(pair.Key))
					continue;

				var editor = MakeEditor(parent, descriptors, pair.Key, pair.Value, new HashSet<string> { pair.Key });
				if (editor != null)
					editors.Add(editor);
			}

			return editors.OrderBy(editor => editor.Position).ThenBy(editor => editor.Name, StringComparer.CurrentCulture).ToList();
		}

		/// <summary>The presenter type for values of the type: the registered one, the one of the type's attribute, or the one for its kind.</summary>
		internal Type FindPresenter(Type valueType)
		{
			if (valueType == null)
				return typeof(ReadonlyPropertyViewModel);

			if (_Editors.TryGetValue(valueType, out var presenter))
				return presenter;

			if (Attribute.GetCustomAttribute(valueType, typeof(EditorPropertyAttribute), true) is EditorPropertyAttribute attribute && attribute.PresenterType != null)
				return attribute.PresenterType;

			var type = Nullable.GetUnderlyingType(valueType) ?? valueType;
			if (type == typeof(bool))
				return typeof(BoolPropertyViewModel);
			if (type.IsEnum)
				return typeof(EnumPropertyViewModel);
			if (type == typeof(string))
				return typeof(StringPropertyViewModel);
			if (type.FullName == ColorTypeName)
				return typeof(ColorPropertyViewModel);
			if (type == typeof(DateTime))
				return typeof(DateTimePropertyViewModel);
			if (type.IsPrimitive || type == typeof(decimal))
				return typeof(NumericValuePropertyViewModel);

			return typeof(ReadonlyPropertyViewModel);
		}

		/// <summary>True for values that have no editor properties of their own.</summary>
		internal static bool IsSimple(Type type)
		{
			type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
			return type == null || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type.FullName == ColorTypeName || type == typeof(object);
		}

		/// <summary>The descriptors of the editor properties of the values of the connector, as adjusted by the first value.</summary>
		internal DescriptorCollection<PropertyDescriptor> ReadDescriptors(IPropertyConnector parent)
		{
			var descriptors = new DescriptorCollection<PropertyDescriptor>();
			var owners = parent.Values.Where(owner => owner != null).ToList();
			var type = CommonType(owners) ?? parent.ConnectorType;

			if (!IsSimple(type))
			{
				foreach (var property in EditorProperties(type))
					AddDescriptors(descriptors, property);
			}

			(owners.FirstOrDefault() as IPropertyAdjust)?.AdjustProperties(descriptors);
			return descriptors;
		}

		private static void AddDescriptors(DescriptorCollection<PropertyDescriptor> descriptors, PropertyInfo property)
		{
			var attributes = Attribute.GetCustomAttributes(property, typeof(EditorPropertyAttribute), true).Cast<EditorPropertyAttribute>().ToList();
			var name = (Attribute.GetCustomAttribute(property, typeof(DisplayNameAttribute), true) as DisplayNameAttribute)?.DisplayName;
			var description = (Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute), true) as DescriptionAttribute)?.Description;
			var category = Attribute.GetCustomAttribute(property, typeof(CategoryAttribute), true) as CategoryAttribute;
			var browsable = (Attribute.GetCustomAttribute(property, typeof(BrowsableAttribute), true) as BrowsableAttribute)?.Browsable ?? true;
			var style = Attribute.GetCustomAttribute(property, typeof(StyleAttribute), true) as StyleAttribute
				?? Attribute.GetCustomAttribute(property.PropertyType, typeof(StyleAttribute), true) as StyleAttribute;
			var metadata = Attribute.GetCustomAttributes(property, true).OfType<IPropertyMetadata>().FirstOrDefault()
				?? Attribute.GetCustomAttributes(property.PropertyType, true).OfType<IPropertyMetadata>().FirstOrDefault();

			foreach (var attribute in attributes)
			{
				var composite = attribute is CompositeEditorPropertyAttribute;
				var key = composite ? PropertyDescriptor.GroupName(property.Name) : property.Name;
				descriptors[key] = new PropertyDescriptor(key, composite ? null : property.PropertyType)
				{
					Name = string.IsNullOrEmpty(name) ? property.Name : name,
					Description = description,
					Category = category == null ? null : new PropertyCategory(category),
					EditorProperties = attribute,
					Metadata = metadata,
					IsVisible = browsable,
					IsStyleProperty = style?.IsStyle ?? true
				};
			}
		}

		private EditorDescriptor MakeEditor(IPropertyConnector parent, DescriptorCollection<PropertyDescriptor> descriptors, string key, PropertyDescriptor descriptor, HashSet<string> visiting)
		{
			if (descriptor.EditorProperties is CompositeEditorPropertyAttribute composite && descriptor.CustomConnectProperties == null)
			{
				var members = (composite.Properties ?? new string[0])
					.Select(member => ResolveMember(parent, descriptors, member, visiting))
					.Where(member => member != null)
					.ToList();

				if (members.Count == 0)
					return null;

				var model = CompositePropertyConnector.Create(key, parent, members.Select(member => member.Model).ToList());
				return new EditorDescriptor(this, key, descriptor, model, members);
			}

			var connector = descriptor.CustomConnectProperties != null ? descriptor.CustomConnectProperties(parent, descriptor) : Connect(parent, descriptor.PropertyName);
			return connector == null ? null : new EditorDescriptor(this, key, descriptor, connector, null);
		}

		/// <summary>The editor of a member of a composite entry; a dotted key ("A.B") names entry B of the value of A.</summary>
		private EditorDescriptor ResolveMember(IPropertyConnector parent, DescriptorCollection<PropertyDescriptor> descriptors, string key, HashSet<string> visiting)
		{
			var dot = key.IndexOf('.');
			if (dot < 0)
			{
				if (!descriptors.TryGetValue(key, out var descriptor) || !visiting.Add(key))
					return null;

				var editor = MakeEditor(parent, descriptors, key, descriptor, visiting);
				visiting.Remove(key);
				return editor;
			}

			var head = key.Substring(0, dot);
			var headConnector = descriptors.TryGetValue(head, out var headDescriptor) && headDescriptor.CustomConnectProperties != null
				? headDescriptor.CustomConnectProperties(parent, headDescriptor)
				: Connect(parent, headDescriptor?.PropertyName ?? head);

			return headConnector == null ? null : ResolveMember(headConnector, ReadDescriptors(headConnector), key.Substring(dot + 1), new HashSet<string>());
		}

		/// <summary>A connector to the named property of the values of the parent; null when they have none.</summary>
		private static IPropertyConnector Connect(IPropertyConnector parent, string propertyName)
		{
			var type = CommonType(parent.Values.Where(owner => owner != null).ToList()) ?? parent.ConnectorType;
			var property = type == null || propertyName == null ? null : FindProperty(type, propertyName);
			if (property == null)
				return null;

			var connectorType = typeof(ReflectionPropertyConnector<>).MakeGenericType(property.PropertyType);
			return (IPropertyConnector)Activator.CreateInstance(connectorType, parent, property);
		}

		/// <summary>The public instance properties of the type that carry an editor attribute; of properties hidden by name, the most derived one.</summary>
		private static IEnumerable<PropertyInfo> EditorProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(property => property.GetIndexParameters().Length == 0)
				.GroupBy(property => property.Name)
				.Select(group => group.OrderByDescending(property => Depth(property.DeclaringType)).First())
				.Where(property => Attribute.IsDefined(property, typeof(EditorPropertyAttribute), true));
		}

		private static PropertyInfo FindProperty(Type type, string name)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(property => property.Name == name && property.GetIndexParameters().Length == 0)
				.OrderByDescending(property => Depth(property.DeclaringType))
				.FirstOrDefault();
		}

		private static int Depth(Type type)
		{
			var depth = 0;
			for (; type != null; type = type.BaseType)
				depth++;

			return depth;
		}

		/// <summary>The most derived type that all the objects are of; null for none.</summary>
		private static Type CommonType(IReadOnlyCollection<object> objects)
		{
			Type common = null;
			foreach (var type in objects.Select(o => o.GetType()))
			{
				if (common == null)
					common = type;
				else
					while (!common.IsAssignableFrom(type))
						common = common.BaseType;
			}

			return common;
		}
	}
}
