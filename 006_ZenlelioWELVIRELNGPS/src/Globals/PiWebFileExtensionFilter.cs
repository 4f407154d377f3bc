/*
 * Builds the FileExtensionFilter for a PiWeb file extension, with a localized label looked up by
 * the enum member's name; only Qdb is handled, and any other value throws
 * ArgumentOutOfRangeException.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    public static class PiWebFileExtensionFilter
    {
        public static FileExtensionFilter Create(PiWebFileExtension extension)
        {
            switch (extension)
            {
                case PiWebFileExtension.Qdb:    return new FileExtensionFilter(ResourceHelper.Get(typeof(PiWebFileExtensionFilter), nameof(PiWebFileExtension.Qdb)), "*.qdb", true);
                default:                        throw new ArgumentOutOfRangeException(nameof(extension));
            }
        }
    }
}
