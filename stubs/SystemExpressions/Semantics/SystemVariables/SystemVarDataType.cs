// Stand-in for the outside expression library: the value types that system variables and their parameters declare.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public enum SystemVarDataTypeId
	{
		Unknown,
		String,
		Int,
		Float,
		Real,
		DateTime,
		Boolean,
		List,
		Expression,
		SystemVar,
		Other,
	}

	/// <summary>
	/// A declared value type; the instances are shared, so they compare by reference.
	/// </summary>
	public sealed class SystemVarDataType
	{
		public static readonly SystemVarDataType String = new SystemVarDataType(SystemVarDataTypeId.String, typeof(string));
		public static readonly SystemVarDataType Integer = new SystemVarDataType(SystemVarDataTypeId.Int, typeof(int));
		public static readonly SystemVarDataType Double = new SystemVarDataType(SystemVarDataTypeId.Real, typeof(double));
		public static readonly SystemVarDataType DateTime = new SystemVarDataType(SystemVarDataTypeId.DateTime, typeof(DateTime));
		public static readonly SystemVarDataType Boolean = new SystemVarDataType(SystemVarDataTypeId.Boolean, typeof(bool));
		public static readonly SystemVarDataType List = new SystemVarDataType(SystemVarDataTypeId.List, typeof(object[]));
		public static readonly SystemVarDataType Other = new SystemVarDataType(SystemVarDataTypeId.Other, typeof(object));

		private SystemVarDataType(SystemVarDataTypeId typeId, Type clrType)
		{
			TypeId = typeId;
			ClrType = clrType;
		}

		public SystemVarDataTypeId TypeId { get; }

		/// <summary>
		/// The .NET type that values of this type have after conversion.
		/// </summary>
		public Type ClrType { get; }

		/// <summary>
		/// Maps a .NET type (nullable or not) to the declared type; anything unknown is <see cref="Other"/>.
		/// </summary>
		public static SystemVarDataType FromType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return String;
			if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint) || type == typeof(byte))
				return Integer;
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
				return Double;
			if (type == typeof(DateTime))
				return DateTime;
			if (type == typeof(bool))
				return Boolean;
			if (type.IsArray)
				return List;
			return Other;
		}

		public override string ToString()
		{
			return TypeId.ToString();
		}
	}
}
