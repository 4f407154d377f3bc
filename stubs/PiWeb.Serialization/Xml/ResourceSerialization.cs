// Part of the serialization stand-in: writes and reads resources as their ResourceSerializableAttribute says.
using System;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	internal static class ResourceSerialization
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		public static void Write(IWritableNode node, object resource, Type declaredType)
		{
			if (resource == null)
				return;

			var attribute = GetAttribute(resource.GetType()) ?? GetAttribute(declaredType);
			if (attribute?.SerializerType != null)
			{
				var serializer = Activator.CreateInstance(attribute.SerializerType, true);
				FindSerializerMethod(attribute.SerializerType, "Serialize", 2).Invoke(serializer, new[] { node, resource });
			}
			else if (attribute?.SerializeMethod != null)
			{
				var method = resource.GetType().GetMethods(AnyInstance)
					.First(m => m.Name == attribute.SerializeMethod && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(IWritableNode)));
				method.Invoke(resource, new object[] { node });
			}
			else if (resource is ISerializable serializable)
			{
				serializable.Serialize(node);
			}
			else if (resource is ISerializableValue value)
			{
				node.WriteString(value.ToInvariantString());
			}
			else
			{
				node.WriteString(ValueText.Format(resource));
			}
		}

		public static object Read(IReadableNode node, Type type)
		{
			var attribute = GetAttribute(type);
			if (attribute?.SerializerType != null)
			{
				var serializer = Activator.CreateInstance(attribute.SerializerType, true);
				return FindSerializerMethod(attribute.SerializerType, "Deserialize", 1).Invoke(serializer, new object[] { node });
			}

			if (attribute?.DeserializeMethod != null)
			{
				var owner = attribute.Type ?? type;
				var method = owner.GetMethods(AnyStatic)
					.First(m => m.Name == attribute.DeserializeMethod && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(IReadableNode)));
				return method.Invoke(null, new object[] { node });
			}

			if (typeof(ISerializable).IsAssignableFrom(type))
			{
				var serializable = (ISerializable)Activator.CreateInstance(type, true);
				node.Deserialize(serializable);
				return serializable;
			}

			if (typeof(ISerializableValue).IsAssignableFrom(type))
			{
				var value = (ISerializableValue)Activator.CreateInstance(type, true);
				value.ParseInvariantString(node.ReadStringElement());
				return value;
			}

			return ValueText.Parse(type, node.ReadStringElement());
		}

		private static ResourceSerializableAttribute GetAttribute(Type type)
		{
			return type?.GetCustomAttribute<ResourceSerializableAttribute>(true);
		}

		private static MethodInfo FindSerializerMethod(Type serializerType, string name, int parameterCount)
		{
			return serializerType.GetMethods(AnyInstance).First(m => m.Name == name && m.GetParameters().Length == parameterCount);
		}
	}
}
