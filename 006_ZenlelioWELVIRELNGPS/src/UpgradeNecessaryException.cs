/*
 * Signals that an upgrade from an existing version to a required version is needed, keeping both
 * versions, whether automatic upgrade is allowed and the causing exception. The message is built
 * by a static helper before the base constructor runs, from one of two localized resource texts.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS
{
    public class UpgradeNecessaryException : Exception
    {
        #region Construction

        public UpgradeNecessaryException(Version requiredVersion, Version existingVersion, bool autoUpgradeAllowed, Exception innerException)
            : base(CreateExceptionMessage(requiredVersion, existingVersion, autoUpgradeAllowed), innerException)
        {
            RequiredVersion = requiredVersion;
            ExistingVersion = existingVersion;
            AutoUpgradeAllowed = autoUpgradeAllowed;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets a value indicating whether the automatic upgrade is allowed.
        /// </summary>
        public bool AutoUpgradeAllowed { get; }

        /// <summary>
        ///     Gets the existing version.
        /// </summary>
        public Version ExistingVersion { get; }

        /// <summary>
        ///     Gets the required version.
        /// </summary>
        public Version RequiredVersion { get; }

        #endregion

        #region Methods

        private static string CreateExceptionMessage(Version requiredVersion, Version existingVersion, bool autoUpgradeAllowed)
        {
            var pirepVersion = typeof(UpgradeNecessaryException).Assembly.GetName().Version.ToString(2); // "pi | reports" is internally still called "pirep"... nasty.
            // The flag only picks the resource key; both texts get the same arguments in the order
            // existing version, required version, assembly version.
            if (autoUpgradeAllowed)
            {
                return ResourceHelper.Format<UpgradeNecessaryException>("MessageAutoUpgrade", existingVersion, requiredVersion, pirepVersion);
            }

            return ResourceHelper.Format<UpgradeNecessaryException>("MessageNoAutoUpgrade", existingVersion, requiredVersion, pirepVersion);
        }

        #endregion
    }
}
