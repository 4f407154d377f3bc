namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Template info of a group that belongs to a group category; groups with the same category
    /// and name count as the same template.
    /// </summary>
    public class GroupTemplateInfo : TemplateInfo
    {
        #region CTor

        protected GroupTemplateInfo(string groupCategory, string groupName)
            : base("Group:" + groupCategory + "/" + groupName, groupName, groupCategory)
        {
        }

        public static GroupTemplateInfo Create(string groupCategory, string groupName)
        {
            return new GroupTemplateInfo(groupCategory, groupName);
        }

        #endregion CTor
    }
}
