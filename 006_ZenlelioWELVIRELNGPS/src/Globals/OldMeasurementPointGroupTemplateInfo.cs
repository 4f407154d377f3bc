/*
 * Template-info type built either through the public parameterless constructor, which passes empty
 * strings, or through the static Create factory; both pass a category and a name to the base
 * constructor.
 */
namespace Zenlelio.WELVIREL.NGPS.Globals
{
    public sealed class OldMeasurementPointGroupTemplateInfo : GroupTemplateInfo
    {
        /// <summary>
        /// Chains to the private constructor with empty category and name.
        /// </summary>
        public OldMeasurementPointGroupTemplateInfo()
            : this("", "")
        {
        }

        #region CTor

        private OldMeasurementPointGroupTemplateInfo(string groupCategory, string groupName)
            : base(groupCategory, groupName)
        {
        }

        public static OldMeasurementPointGroupTemplateInfo Create(string groupCategory, string groupName)
        {
            return new OldMeasurementPointGroupTemplateInfo(groupCategory, groupName);
        }

        #endregion CTor
    }
}
