using System;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute to define the position of a hyper reference action.
    /// </summary>
    public class HyperRefPositionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HyperRefPositionAttribute"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        public HyperRefPositionAttribute(int position)
        {
            // No AttributeUsage is declared, so the defaults apply: any target, once per target,
            // and inherited.
            Position = position;
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public int Position { get; }
    }
}
