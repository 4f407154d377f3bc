/*
 * Wraps either an element or a tooltip shape as a highlight target, with equality based on the
 * element when there is one and otherwise on the tooltip shape.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
   public sealed class HighlightInfo : IEquatable<HighlightInfo>
   {
      public HighlightInfo( Element.Element element, bool directSelect = false )
      {
         DirectSelect = directSelect;

         Element = element ?? throw new ArgumentNullException( nameof(element) );

         // The tooltip shape is given a function that returns null for every input.
         TooltipShape = new TooltipElementShape( Element, e => null );
      }

      public HighlightInfo( TooltipShape tooltipShape )
      {
         // Element stays null here, so equality and hashing fall back to the tooltip shape.
         TooltipShape = tooltipShape;
      }

      public bool DirectSelect { get; }

      public Element.Element Element { get; }

      public TooltipShape TooltipShape { get; }

      public override bool Equals( object obj )
      {
         return Equals( obj as HighlightInfo );
      }

      public bool Equals( HighlightInfo other )
      {
         if( other == null )
            return false;

         // When this instance has an element, only the elements are compared, so DirectSelect and
         // TooltipShape play no part.
         if( Element != null )
            return Element.Equals( other.Element );

         return TooltipShape != null && TooltipShape.Equals( other.TooltipShape );
      }

      public override int GetHashCode()
      {
         if( Element != null )
            return Element.GetHashCode();

         // Follows the same order as Equals: element hash, then shape hash, else the constant 99.
         return TooltipShape?.GetHashCode() ?? 99;
      }
   }
}
