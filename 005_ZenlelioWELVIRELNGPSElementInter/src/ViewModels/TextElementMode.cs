/*
 * Lists five modes, from free text to date and selection entry.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
   public enum TextElementMode
   {
      Text,
      Select,
      Date,
      CalendarWeek,
      EditSelect,
   }
}
