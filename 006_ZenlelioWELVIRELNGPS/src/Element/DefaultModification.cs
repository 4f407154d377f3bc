/*
 * Holds one pending handle edit: the handle and elements it applies to, whether it moves or
 * resizes, the delta and optional snap lines per axis. All values are set only by the constructor.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
	using System.Windows;

	public class DefaultModification : Modification
	{
		public DefaultModification(ModificationPoint modPoint,
															 Element[] context,
															 DefaultModificationType type,
															 Vector delta,
															 SnapLine[] targetSnapLineX = null,
															 SnapLine[] targetSnapLineY = null)
			: base(modPoint, context)
		{
			this.Delta = delta;
			this.ModificationType = type;
			this.TargetSnapLineX = targetSnapLineX;
			this.TargetSnapLineY = targetSnapLineY;
		}

		public Vector Delta { get; private set; }

		public DefaultModificationType ModificationType { get; private set; }

		/// <summary>
		/// Null unless the creator passes snap lines, so readers must handle a missing array for
		/// either axis.
		/// </summary>
		public SnapLine[] TargetSnapLineX { get; private set; }

		public SnapLine[] TargetSnapLineY { get; private set; }
	}
}
