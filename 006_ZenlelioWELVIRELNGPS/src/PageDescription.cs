/*
 * Holds a page's description text together with optional parent part paths taken from the page's
 * data binding, and reads and writes both as XML nodes. Serialize writes a Description element
 * and, only when paths exist, a ParentPartPaths node with one Path per entry and one N child per
 * path element. Deserialize reads that layout back, and BeginDeserialization clears the paths
 * first, so a missing node leaves them null.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
    /// <summary>
    /// A description for a page used to generate texts for page headers, table of contents and caption texts
    /// </summary>
    public class PageDescription : IExtendedSerializable
    {
        public PageDescription(string description)
        {
            Description = description;
            ParentPartPaths = null;
        }

        /// <summary>
        /// ParentPartPaths stays null when the page has no data provider.
        /// </summary>
        public PageDescription(Page page)
        {
            Description = page.GetLocalizedPageDescription();

            if (page.DataProvider != null)
            {
                // This needs to be stored in the main layer because the current layer will be not available during deserialization of the chapter cover.
                var parentParts = page.GetPageDataBindingInformationForAllLayer(RequestDataMode.None, false).AllParentParts;
                ParentPartPaths = parentParts.GetPaths().ToArray();
            }
        }

        /// <summary>
        /// Get the description text for a page
        /// </summary>
        public string Description { get; set; }

        public PathInformation[] ParentPartPaths { get; private set; }

        /// <summary>
        /// Resets the paths so earlier values do not survive a read without a ParentPartPaths node;
        /// Description is not reset.
        /// </summary>
        public void BeginDeserialization(System.Version version)
        {
            ParentPartPaths = null;
        }

        public void EndDeserialization(System.Version version)
        {
        }

        public void Serialize(IWritableNode node)
        {
            node.WriteStringElement("Description", Description);

            if (ParentPartPaths != null)
            {
                node.PushNode("ParentPartPaths");

                foreach (var parentPartPath in ParentPartPaths)
                {
                    node.PushNode("Path");

                    foreach (var pathElement in parentPartPath)
                    {
                        node.PushNode("N");
                        // The path element type is stored as a single letter: P for a part, C for
                        // any other type.
                        node.WriteStringAttribute("T", pathElement.Type == InspectionPlanEntity.Part ? "P" : "C");
                        node.WriteString(pathElement.Value);
                        node.PopNode();
                    }

                    node.PopNode();
                }

                node.PopNode();
            }
        }

        public bool Deserialize(IReadableNode rootNode)
        {
            // Unknown child nodes are ignored, and the method always returns true.
            foreach (var readableNode in rootNode.ReadNodes())
            {
                switch (readableNode.Name)
                {
                    case "Description":
                        Description = readableNode.ReadStringElement();
                        break;

                    case "ParentPartPaths":
                        var allParentPartPaths = new List<PathInformation>();

                        foreach (var parentPartPathNode in readableNode.ReadNodes())
                        {
                            // Any T value other than P reads back as a characteristic, matching
                            // how Serialize writes every non-part as C.
                            var parentPartPath = parentPartPathNode.ReadNodes().Select(pathElementNode => new PathElement(pathElementNode.ReadStringAttribute("T") == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, pathElementNode.ReadStringElement()));
                            allParentPartPaths.Add(new PathInformation(parentPartPath));
                        }

                        ParentPartPaths = allParentPartPaths.ToArray();
                        break;
                }
            }

            return true;
        }
    }
}
