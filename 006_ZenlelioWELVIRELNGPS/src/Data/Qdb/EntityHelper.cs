/*
 * Looks up a localized entity label, using the entity's ToString value as resource key and
 * appending "s" for the plural.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class EntityHelper
	{
		public static string GetLabel(Entity entity, bool plural = false)
		{
			string key = entity.ToString();

			if (plural)
			{
				key += "s";
			}

			return ResourceHelper.Get<EntityHelper>(key);
		}
	}
}
