namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Basic type to hold a Modification of an Element
    /// </summary>
    public abstract class Modification
    {
        /// <summary>
        /// Construct Modification
        /// </summary>
        /// <param name="modPoint">Modification point</param>
        protected Modification(ModificationPoint modPoint, Element[] context)
        {
            // The modification point also yields the source, so Source depends on it being set.
            ModificationPoint = modPoint;
            // The context array is kept as given, without a copy or a null check.
            Context = context;
        }

        /// <summary>
        /// Gets the source of the modification
        /// </summary>
        public Element Source => ModificationPoint.Element;

        /// <summary>
        /// Gets the modification point
        /// </summary>
        public ModificationPoint ModificationPoint { get; }

        /// <summary>
        /// Gets the context of the modification
        /// </summary>
        public Element[] Context { get; }
    }
}
