/*
 * Holds a titled, indexed category of property-grid entries, mapped to JSON, and prunes those
 * entries against a dictionary of attribute definitions that are still available.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class AttributePropertyGridCategory : AttributePropertyGridEntry
	{
		#region Constructors

		public AttributePropertyGridCategory(string title, int index) : base()
		{
			Title = title;
			Index = index;
		}

		public AttributePropertyGridCategory() : base()
		{
		}
		#endregion

		#region Properties

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("entries")]
		public List<AttributePropertyGridEntry> Entries { get; set; } = new List<AttributePropertyGridEntry>();

		[JsonProperty("index")]
		public int Index { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Groups are checked first. Then direct items whose key is missing from
		/// availableAttributes are removed; ToList collects them first so Entries isn't changed
		/// mid-enumeration. Finally the kept items' keys are taken out of the dictionary. For
		/// example, with dictionary {1,2} and items 1 and 3, item 3 is dropped and the dictionary
		/// ends as {2}.
		/// </summary>
		public void Check(Dictionary<ushort, AbstractAttributeDefinition> availableAttributes)
		{
			Entries.OfType<AttributePropertyGridGroup>().ForEach(group => group.Check(availableAttributes));

			Entries.OfType<AttributePropertyGridItem>()
				.Where(item => !availableAttributes.ContainsKey(item.Key))
				.ToList()
				.ForEach(r => Entries.Remove(r));

			Entries.OfType<AttributePropertyGridItem>().ForEach(i => availableAttributes.Remove(i.Key));
		}
		#endregion Methods
	}
}
