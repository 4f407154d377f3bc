using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	/// <summary>
	/// Tooltip shape that carries a data item; the tooltip is built from that item on demand.
	/// </summary>
	public abstract class TaggedTooltipShape<T> : TooltipShape
	{
		private readonly Func<T, ElementTooltip> _TooltipCreator;

		protected TaggedTooltipShape(T data, Func<T, ElementTooltip> tooltipCreator)
		{
			_TooltipCreator = tooltipCreator ?? throw new ArgumentNullException(nameof(tooltipCreator));
			Data = data;
		}

		public T Data { get; }

		/// <summary>
		/// Builds the tooltip anew through the creator each time it is called.
		/// </summary>
		public override ElementTooltip GetTooltip()
		{
			return _TooltipCreator(Data);
		}
	}
}
