/*
 * Filters inspection plan entities by how many path levels they sit below their parent part. The
 * depth is written and read as a single integer element.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;

public class CharacteristicDepthFilter : VirtualAttributeFilter
{
	public CharacteristicDepthFilter()
	{
		// The default of 1 means a filter built without Create or deserialization matches only
		// entities exactly one path level below their parent part.
		CharacteristicDepth = 1;
	}

	public int CharacteristicDepth { get; private set; }

	public override bool IsValid(IInspectionPlanEntity entity)
	{
		return entity.Path.RelativeTo(entity.Path.ParentPartPath).Count == CharacteristicDepth;
	}

	public override void Serialize(IWritableNode node)
	{
		node.WriteIntegerElement(nameof(CharacteristicDepth), CharacteristicDepth);
	}

	public override bool Deserialize(IReadableNode node)
	{
		// Only the element named CharacteristicDepth is consumed here. Returning false tells the
		// caller that any other element was not handled.
		switch (node.Name)
		{
			case nameof(CharacteristicDepth):
			{
				CharacteristicDepth = node.ReadIntegerElement();
				return true;
			}
			default:
			{
				return false;
			}
		}
	}

	public static CharacteristicDepthFilter Create(int characteristicDepth)
	{
		return new CharacteristicDepthFilter { CharacteristicDepth = characteristicDepth };
	}

	public override string ToString()
	{
		return ResourceHelper.Format<CharacteristicDepthFilter>("CharacteristicDepthFilter", CharacteristicDepth);
	}
}
