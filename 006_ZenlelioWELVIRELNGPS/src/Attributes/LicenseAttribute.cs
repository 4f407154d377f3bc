using System;
using Zenlelio.WELVIREL.Globals.Features;

namespace Zenlelio.WELVIREL.NGPS.Attributes
{
    /// <summary>
    /// Attribute for a element to resolve license options
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LicenseAttribute : Attribute
    {
        /// <summary>
        /// Null until IsLicensed is first read. After that, the license query is not repeated for
        /// this attribute instance.
        /// </summary>
        private bool? _IsLicensed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttribute" /> class.
        /// </summary>
        /// <param name="licenseOption">
        /// The license option for the element 
        /// e.g. LicensingOption.ReportMultiPart
        /// </param>
        public LicenseAttribute(LicensingOption licenseOption)
        {
            LicenseOption = licenseOption;
        }

        /// <summary>
        /// Gets a value indicating whether the element is licensed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is licensed; otherwise, <c>false</c>.
        /// </value>
        public bool IsLicensed
        {
            get
            {
                if (_IsLicensed == null)
                {
                    // The option is passed by its enum name, so renaming a LicensingOption member
                    // changes the key that is queried.
                    _IsLicensed = PiWebFeatureSwitch.License.QueryLicenseOption(LicenseOption.ToString());
                }
                return _IsLicensed.Value;
            }
        }

        /// <summary>
        /// Gets the type of the license option 
        /// e.g. LicensingOption.ReportMultiPart
        /// </summary>
        /// <value>
        /// The license option for the element.
        /// </value>
        public LicensingOption LicenseOption { get; }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            LicenseAttribute attrib = obj as LicenseAttribute;
            // Equality and hash code compare only the option, not the cached query result.
            return attrib != null && attrib.LicenseOption == LicenseOption;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return LicenseOption.GetHashCode();
        }
    }
}
