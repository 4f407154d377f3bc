using System;


namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Informs about the allowed rotations for an orientation. As default, rotation is allowed.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AllowedRotationAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedRotationAttribute"/> class.
        /// </summary>
        public AllowedRotationAttribute()
            : this(AllowedRotation.XYZ)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedRotationAttribute"/> class.
        /// </summary>
        /// <param name="allowedRotation">The allowed rotation.</param>
        public AllowedRotationAttribute(AllowedRotation allowedRotation)
        {
            // The parameterless constructor passes XYZ, so an attribute with no arguments allows
            // every rotation.
            this.AllowedRotation = allowedRotation;
        }

        /// <summary>
        /// Gets whether a specific rotation is allowed.
        /// </summary>
        public AllowedRotation AllowedRotation { get; }

        /// <summary>
        /// Determines whether the <paramref name="allowedRotation">specified <see cref="AllowedRotation"/></paramref> is allowed.
        /// </summary>
        /// <param name="allowedRotation">The specified <see cref="AllowedRotation"/>.</param>
        /// <returns>
        ///   <c>true</c> if [is rotation allowed] [the specified allowed rotation]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRotationAllowed(AllowedRotation allowedRotation)
        {
            // Every requested flag must be set; with XYZ allowed, asking for X and Y gives true,
            // and asking for 0 always gives true.
            return (this.AllowedRotation & allowedRotation) == allowedRotation;
        }
    }
}
