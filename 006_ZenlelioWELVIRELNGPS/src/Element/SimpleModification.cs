/*
 * Carries one move or resize step of a modification point over its context elements: how far the
 * location shifted and how much the size changed.
 */
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class SimpleModification : Modification
    {
        public SimpleModification(
            ModificationPoint modPoint,
            Element[] context,
            Vector locationDelta,
            Vector sizeDelta)
            : base(modPoint, context)
        {
            LocationDelta = locationDelta;
            SizeDelta = sizeDelta;
        }

        public Vector LocationDelta { get; }

        public Vector SizeDelta { get; }
    }
}
