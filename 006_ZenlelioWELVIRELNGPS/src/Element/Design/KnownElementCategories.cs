namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    /// <summary>
    /// Represents a class of commonly used <see cref="ElementDesignInformation.ElementCategory"/>. 
    /// </summary>
    public class KnownElementCategories
    {
        #region Constants

        /// <summary>
        /// Category for audit information.
        /// </summary>
        public const string Audit = "Audit";
        /// <summary>
        /// Category for general elements.
        /// </summary>
        public const string General = "General";
        /// <summary>
        /// Category for elements which are related to tables or dimension tables.
        /// </summary>
        public const string TablesAndDirectories = "TablesAndDirectories";
        /// <summary>
        /// Category for statistical charts.
        /// </summary>
        public const string Statistics = "Statistics";
        /// <summary>
        /// Category for elements which can be assigned an <see cref="InspectionPlan.Result"/> to.
        /// </summary>
        public const string InteractiveElements = "InteractiveElements";
        /// <summary>
        /// Category for <see cref="InspectionPlan.FormPlot"/>.
        /// </summary>
        public const string Formplots = "Formplots";
        /// <summary>
        /// Category for container which contain multiple elements.
        /// </summary>
        public const string Container = "Container";
        /// <summary>
        /// Category for auto shapes("basic shapes, block arrows, flow chart, stars and banners, callouts").
        /// </summary>
        public const string AutoShapes = "AutoShapes";
        /// <summary>
        /// Category for templates.
        /// </summary>
        public const string Templates = "Templates";
        /// <summary>
        /// Category for images.
        /// </summary>
        public const string Images = "Images";
        /// <summary>
        /// Category for defect elements.
        /// </summary>
        public const string Defect = "Defect";

        #endregion Constants
    }
}
