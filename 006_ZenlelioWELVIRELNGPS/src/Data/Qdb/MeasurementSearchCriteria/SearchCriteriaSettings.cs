/*
 * Holds the grouping and depth options of a measurement search and writes and reads them as named
 * elements of a node tree. Serialize writes each property as its own element and skips
 * GroupByTimeSpan and GroupBy when they are null. Deserialize is called once per element, sets the
 * property whose name matches, and returns false for names it does not know. Equals compares
 * SearchDeep, GroupType, GroupBy and only the Type of GroupByTimeSpan. Changed is raised on
 * request, with the caller passed through.
 */
using System;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriteriaSettings : ISerializable, IRaiseChangedExplicitly
    {
        /// <summary>
        /// Format version from which GroupBy is stored as an integer. Older nodes hold it as text.
        /// </summary>
        private readonly Version Version74 = new Version(7, 4);

        public SearchCriteriaSettings()
        {
            // New settings start ungrouped and with a non-null time span, so Serialize writes a
            // GroupByTimeSpan element for them.
            this.GroupType = MeasurementCriteriaGroupType.None;

            this.GroupByTimeSpan = new DateTimeRange();
        }

        public ushort? GroupBy { get; set; }

        public DateTimeRange GroupByTimeSpan { get; set; }

        public MeasurementCriteriaGroupType GroupType { get; set; }

        public bool SearchDeep { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SearchCriteriaSettings);
        }

        public bool Equals(SearchCriteriaSettings other)
        {
            if (other == null)
                return false;

            // Two time spans count as equal when both are null or both share a Type, whatever else
            // they hold.
            return (this.SearchDeep == other.SearchDeep) &&
                (this.GroupType == other.GroupType) &&
                (this.GroupBy == other.GroupBy) &&
                ((this.GroupByTimeSpan != null && other.GroupByTimeSpan != null && this.GroupByTimeSpan.Type == other.GroupByTimeSpan.Type) || (this.GroupByTimeSpan == null && other.GroupByTimeSpan == null));
        }

        public override int GetHashCode()
        {
            // GroupByTimeSpan is left out of the hash, which keeps equal settings at equal hashes
            // because Equals looks only at its Type.
            return this.SearchDeep.GetHashCode() ^ this.GroupType.GetHashCode() ^ this.GroupBy.GetHashCode();
        }

        public event EventHandler<ChangeRaisedEventArgs> Changed;

        public void RaiseChanged(object raisedBy)
        {
            // The local copy means a handler removed between the check and the call cannot cause a
            // null invocation.
            EventHandler<ChangeRaisedEventArgs> handler = this.Changed;
            if (handler != null)
                handler(this, new ChangeRaisedEventArgs(raisedBy));
        }

        public void Serialize(IWritableNode node)
        {
            if (this.GroupByTimeSpan != null)
            {
                node.PushNode(nameof(GroupByTimeSpan));
                this.GroupByTimeSpan.Serialize(node);
                node.PopNode();
            }

            if (this.GroupBy != null)
            {
                node.WriteIntegerElement(nameof(this.GroupBy), this.GroupBy.Value);
            }

            node.WriteEnumElement(nameof(this.GroupType), this.GroupType);
            node.WriteBooleanElement(nameof(this.SearchDeep), this.SearchDeep);
        }

        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case nameof(this.GroupByTimeSpan):
                    // A fresh range replaces any existing one before the node fills it.
                    this.GroupByTimeSpan = new DateTimeRange();
                    node.Deserialize(this.GroupByTimeSpan);
                    return true;

                case nameof(this.GroupBy):
                    // Before 7.4 the value is text. "12" sets GroupBy to 12, while "70000" or a
                    // non-number fails TryParse and leaves GroupBy as it was.
                    if (node.Version < this.Version74)
                    {
                        string groupByValue = node.ReadStringElement();
                        ushort groupBy;
                        if (ushort.TryParse(groupByValue, out groupBy))
                            this.GroupBy = groupBy;
                    }
                    else
                    {
                        // From 7.4 on the value is read as an integer and narrowed to ushort.
                        this.GroupBy = (ushort)node.ReadIntegerElement();
                    }

                    return true;

                case nameof(this.GroupType):
                    this.GroupType = node.ReadEnumElement<MeasurementCriteriaGroupType>();
                    return true;

                case nameof(this.SearchDeep):
                    this.SearchDeep = node.ReadBooleanElement();
                    return true;
            }

            // False tells the caller that this element was not consumed here.
            return false;
        }
    }
}
