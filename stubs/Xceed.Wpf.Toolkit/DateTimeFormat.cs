// Stand-in for the outside enum Xceed.Wpf.Toolkit.DateTimeFormat: how a date time control shows its value.
namespace Xceed.Wpf.Toolkit
{
	public enum DateTimeFormat
	{
		FullDateTime,
		Custom
	}
}
