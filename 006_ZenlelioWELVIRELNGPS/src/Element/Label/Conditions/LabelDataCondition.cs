/*
 * Base class for label conditions. It holds two argument slots, the target format applied on a
 * match, and a category, and leaves the data type, argument count and matching test to subclasses.
 * Arguments and the target format are written to XML nodes, and Deserialize reads back one child
 * node per call. Equality requires the same runtime type, argument count and target format, and
 * equal values in both slots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

public abstract class LabelDataCondition : ISerializable
{
	/// <summary>
	/// There are always two slots whatever ArgumentCount says; slots the condition does not use
	/// stay null.
	/// </summary>
	private readonly object[] _Arguments = new object[2];

	public ConditionTargetFormat TargetFormat { get; set; } = new ConditionTargetFormat();

	public LabelDataConditionCategory Category { get; }

	public object[] Arguments
	{
		get
		{
			return _Arguments;
		}
		set
		{
			// Copies at most two items into the existing array. Extra items in a longer array are
			// dropped, and a shorter array leaves the remaining slots unchanged.
			for (int i = 0; i < Math.Min(value.Length, _Arguments.Length); i++)
			{
				_Arguments[i] = value[i];
			}
		}
	}

	public abstract SystemVarDataType SupportedType { get; }

	public abstract LabelDataConditionArgumentCount ArgumentCount { get; }

	public abstract IEnumerable<SystemVarDataType> ArgumentTypes { get; }

	public virtual bool UpdateOnPaint { get; }

	protected LabelDataCondition(LabelDataConditionCategory category)
	{
		Category = category;
	}

	public abstract string GetDisplayName(Zenlelio.WELVIREL.NGPS.Element.Element element);

	public abstract bool Matches(Zenlelio.WELVIREL.NGPS.Element.Element element, object value);

	public override bool Equals(object obj)
	{
		if (obj == null || GetType() != obj.GetType())
		{
			return false;
		}
		if (obj is LabelDataCondition labelDataCondition)
		{
			bool flag = labelDataCondition.ArgumentCount == ArgumentCount && TargetFormat.Equals(labelDataCondition.TargetFormat);
			// Both slots are compared even when ArgumentCount uses fewer.
			for (int i = 0; i < _Arguments.Length && flag; i++)
			{
				flag &= object.Equals(_Arguments[i], labelDataCondition._Arguments[i]);
			}
			return flag;
		}
		return false;
	}

	public override int GetHashCode()
	{
		int num = TargetFormat.GetHashCode();
		for (int i = 0; i < _Arguments.Length; i++)
		{
			// Null slots are skipped, so they add nothing to the hash.
			if (_Arguments[i] != null)
			{
				num ^= _Arguments[i].GetHashCode();
			}
		}
		return num;
	}

	public virtual void Serialize(IWritableNode node)
	{
		// The loop bound is the numeric value of ArgumentCount. Each non-null argument is cast to
		// string, so stored arguments must be strings to be written.
		for (int i = 0; i < (int)ArgumentCount; i++)
		{
			object obj = _Arguments[i];
			if (obj != null)
			{
				node.PushNode("Argument" + i.ToString(CultureInfo.InvariantCulture));
				node.WriteString((string)obj);
				node.PopNode();
			}
		}
		node.PushNode("TargetFormat");
		node.WriteTypeInfo(TargetFormat);
		TargetFormat.Serialize(node);
		node.PopNode();
	}

	public virtual bool Deserialize(IReadableNode node)
	{
		switch (node.Name)
		{
		case "Argument0":
		case "Argument1":
		{
			// For example, "Argument1".Substring(8) gives "1", so the node name picks the slot
			// directly.
			int num = int.Parse(node.Name.Substring(8), CultureInfo.InvariantCulture);
			num = Math.Min(_Arguments.Length, Math.Max(0, num));
			_Arguments[num] = node.ReadStringElement();
			return true;
		}
		case "TargetFormat":
		{
			ConditionTargetFormat conditionTargetFormat = (ConditionTargetFormat)node.CreateObjectFromTypeInfo();
			node.Deserialize(conditionTargetFormat);
			// A null from the type info is replaced by a default format.
			TargetFormat = conditionTargetFormat ?? new ConditionTargetFormat();
			break;
		}
		default:
			return false;
		}
		return true;
	}
}
