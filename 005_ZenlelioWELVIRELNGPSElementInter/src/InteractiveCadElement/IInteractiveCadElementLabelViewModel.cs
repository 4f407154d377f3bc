/*
 * Gives a label its anchor position as a point in 3D space.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
   using System.Windows.Media.Media3D;

   public interface IInteractiveCadElementLabelViewModel
   {
      Point3D Position { get; }
   }
}
