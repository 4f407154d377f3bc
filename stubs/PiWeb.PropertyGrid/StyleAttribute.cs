// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.StyleAttribute: tells whether a property
// belongs to the style that is copied from one element to another; properties without it do.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public class StyleAttribute : Attribute
	{
		public StyleAttribute(bool isStyle = true)
		{
			IsStyle = isStyle;
		}

		public bool IsStyle { get; }
	}
}
