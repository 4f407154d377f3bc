/*
 * Holds one audit function's settings (name, priority, group, a weight kept non-negative, a
 * comment) and a list of named nominal measurement point counts. It converts them to and from XML
 * through Serialize and Deserialize, and to and from an editable "name = count" text. Deserialize
 * is handed one child node at a time and returns whether it consumed that node. Equality and
 * hashing both go by name, ignoring case. The comparer uses the same name equality and orders
 * functions by group first, then by list position, name or descending weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    public class AuditFunction : ISerializable
    {
        public AuditFunction()
        {
            // The list is created here so the other members can read NominalMeasPoints without a
            // null check on a fresh instance.
            NominalMeasPoints = new List<AuditNominalMeasPoint>();
        }

        public AuditFunction(string name)
        {
            NominalMeasPoints = new List<AuditNominalMeasPoint>();
            Name = name;
        }

        private string _Group;
        private double _Weight;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        [XmlElement(ElementName = "Priority")]
        public string Priority { get; set; }
        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        [XmlElement(ElementName = "Group")]
        public string Group
        {
            get
            {
                // Never returns null, so Serialize and the comparer can call string methods on
                // Group directly.
                return _Group ?? "";
            }
            set
            { _Group = value; }
        }
        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        [XmlElement(ElementName = "Weight")]
        public double Weight
        {
            get { return _Weight; }
            set
            {
                // Stores the magnitude only, so -2.5 is kept as 2.5 and the weight-based sorting
                // never meets a negative value.
                _Weight = Math.Abs(value);
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is weighted.
        /// </summary>
        public bool IsWeighted
        {
            // A weight within the 1e-12 tolerance passed to IsEqualTo of zero counts as
            // unweighted.
            get { return !Weight.IsEqualTo(0d, 1e-12); }
        }
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the string to edit the Nominal measure points.
        /// </summary>
        /// <value>The Nominal measure points string.</value>
        [XmlIgnore]
        public string NominalMeasPointsEditString
        {
            get
            {
                var builder = new StringBuilder();
                foreach (var point in NominalMeasPoints)
                {
                    if (point.Count.HasValue)
                    {
                        // The column is at least 7 wide and always one wider than the number, so
                        // every entry ends in at least one space. For example, 12345678 has 8
                        // characters, which gives a padding of 9.
                        int padd = Math.Max(7, point.Count.Value.ToString().Length + 1);
                        string format = "{0} = {1, -" + padd + "}";
                        builder.AppendFormat(format, point.Name, point.Count.Value);
                    }
                    else
                    {
                        // An undefined count is written as the "n.def." marker padded to 7
                        // characters, so "n.def. " has one trailing space, which the setter reads
                        // back as undefined.
                        builder.AppendFormat("{0} = {1,-7}", point.Name, "n.def.");
                    }
                }
                return builder.ToString();
            }
            set
            {
                // The whole list is rebuilt and replaced on every assignment, so a null value
                // leaves an empty list.
                List<AuditNominalMeasPoint> nominalMeasPoints = new List<AuditNominalMeasPoint>();
                if (value != null)
                {
                    var split = new StringTokenizer(value, " ", false);
                    string name = null;
                    string count = null;
                    const int UNDEF = -1;
                    // Tokens come from StringTokenizer with a space delimiter. The first token
                    // after a completed pair is a name and the next is its count, and a name left
                    // without a count at the end is dropped.
                    foreach (string tok in split)
                    {
                        // The "=" produced by the getter is only a separator, so it never becomes
                        // a name or a count.
                        if (tok == "=")
                        {
                            // skip
                            continue;
                        }
                        if (name == null)
                        {
                            name = tok;
                        }
                        else
                        {
                            count = tok;
                        }
                        if (name != null && count != null)
                        {
                            int countInt = UNDEF;
                            if (count != "n.def.")
                            {
                                // A failed TryParse sets countInt to 0, so text such as "abc"
                                // yields a count of 0 rather than undefined.
                                int.TryParse(count, out countInt);
                            }
                            // A count parsed as -1 equals UNDEF, so it is stored as null just like
                            // "n.def.". For example, "P1 = -1" yields an undefined count.
                            nominalMeasPoints.Add(new AuditNominalMeasPoint() { Name = name, Count = (countInt != UNDEF ? countInt : (int?)null) });
                            name = null;
                            count = null;
                        }
                    }
                }
                NominalMeasPoints = nominalMeasPoints;
            }
        }

        /// <summary>
        /// Gets or sets the nominal measure points.
        /// </summary>
        [XmlElement(ElementName = "NominalMeasPoints")]
        public List<AuditNominalMeasPoint> NominalMeasPoints { get; set; }

        public int? GetNominalMeasPointsFor(string name)
        {
            // Matches the name exactly, with case, and skips points whose count is undefined. It
            // returns null when no point qualifies, because FirstOrDefault over int? yields null.
            return NominalMeasPoints.Where(pt => pt.Name == name && pt.Count.HasValue).Select(pt => pt.Count).FirstOrDefault();
        }

        /// <summary>
        /// Returns a String that represents this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name != null ? Name : "";
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var func = obj as AuditFunction;
            // Two functions whose names are both null are equal, because String.Equals treats two
            // nulls as equal.
            return func != null && String.Equals(Name, func.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///  Returns the hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            if (Name == null)
            {
                return 0;
            }
            // Lowercasing before hashing keeps names that differ only in case in the same bucket,
            // in line with Equals.
            return Name.ToLower().GetHashCode();
        }

        /// <summary>
        /// Serializes this instance with the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Serialize(IWritableNode node)
        {
            // Name and Weight are always written. The optional fields after them are omitted when
            // empty, so an empty Group or Priority reads back as absent.
            node.WriteStringElement("Name", Name);
            node.WriteDoubleElement("Weight", Weight);

            if (!String.IsNullOrEmpty(Priority))
            {
                node.WriteStringElement("Priority", Priority);
            }
            if (!String.IsNullOrEmpty(Group))
            {
                node.WriteStringElement("Group", Group);
            }
            if (!String.IsNullOrEmpty(Comment))
            {
                node.WriteStringElement("Comment", Comment);
            }
            if (NominalMeasPoints.Count > 0)
            {
                // Each point becomes a NominalMeasPoint child inside one NominalMeasPoints
                // wrapper. This is the layout the version 6.4 or later branch of Deserialize reads
                // back.
                node.PushNode("NominalMeasPoints");
                foreach (var point in NominalMeasPoints)
                {
                    node.PushNode("NominalMeasPoint");
                    node.WriteStringElement("Name", point.Name);
                    if (point.Count.HasValue)
                    {
                        node.WriteIntegerElement("Count", point.Count.Value);
                    }
                    node.PopNode();
                }
                node.PopNode();
            }
        }

        /// <summary>
        /// Deserializes the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public bool Deserialize(IReadableNode node)
        {
            // The element names match those written by Serialize. An unrecognised name returns
            // false, leaving the node to the caller.
            switch (node.Name)
            {
                case "Name":
                    Name = node.ReadStringElement();
                    return true;
                case "Priority":
                    Priority = node.ReadStringElement();
                    return true;
                case "Group":
                    Group = node.ReadStringElement();
                    return true;
                case "Weight":
                    Weight = node.ReadDoubleElement();
                    return true;
                case "Comment":
                    Comment = node.ReadStringElement();
                    return true;
                case "NominalMeasPoints":
                    // Compatibility with v6.3
                    if (node.Version < new Version(6, 4))
                    {
                        // Files older than 6.4 hold one point per NominalMeasPoints element, so
                        // each such element is appended rather than replacing the list.
                        NominalMeasPoints.Add(DeserializeNominalMeasPoint(node));
                    }
                    else
                    {
                        // Newer files wrap all points in a single element, so the list read here
                        // replaces any existing one.
                        NominalMeasPoints = node.ReadNodes("NominalMeasPoint").Select(DeserializeNominalMeasPoint).ToList();
                    }
                    return true;
            }
            return false;
        }

        private static AuditNominalMeasPoint DeserializeNominalMeasPoint(IReadableNode node)
        {
            AuditNominalMeasPoint point = new AuditNominalMeasPoint();
            // Child nodes other than Name and Count are ignored, and a point missing either keeps
            // that property at its default.
            foreach (var subNode in node.ReadNodes())
            {
                switch (subNode.Name)
                {
                    case "Name":
                        point.Name = subNode.ReadStringElement();
                        break;
                    case "Count":
                        // The value is stored as read, so any int written by Serialize round-trips.
                        point.Count = subNode.IsEmpty ? (int?)null : subNode.ReadIntegerElement();
                        break;
                }
            }
            return point;
        }
    }

    public class AuditFunctionComparer : IEqualityComparer<AuditFunction>, IComparer<AuditFunction>
    {
        /// <summary>
        /// The reference order for Custom sorting. It is null when the two-argument constructor is
        /// used.
        /// </summary>
        IList<AuditFunction> _List;
        bool _UseGroup = true;
        AuditFunctionSortType _SortMode = AuditFunctionSortType.Name;

        public AuditFunctionComparer(bool useGroup, AuditFunctionSortType sortMode)
        {
            _SortMode = sortMode;
            _UseGroup = useGroup;
        }

        public AuditFunctionComparer(bool useGroup, AuditFunctionSortType sortMode, IList<AuditFunction> list)
        {
            _SortMode = sortMode;
            _UseGroup = useGroup;
            _List = list;
        }

        public bool Equals(AuditFunction x, AuditFunction y)
        {
            if (x != null && y != null)
            {
                return string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }
            // A null and a non-null function are unequal, and two nulls are equal.
            return x == null && y == null;
        }

        public int GetHashCode(AuditFunction obj)
        {
            if (obj != null && obj.Name != null)
            {
                return obj.Name.ToLower().GetHashCode();
            }
            return 0;
        }

        private int IndexOf(AuditFunction func)
        {
            // Without a list, every function gets -1, so Custom sorting then finds all functions
            // in the same group equal.
            if (_List == null)
                return -1;
            return _List.IndexOf(func);
        }

        public int Compare(AuditFunction x, AuditFunction y)
        {
            // Equal names return 0 before any group or weight check.
            if (Equals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                // Nulls sort after every non-null function.
                return 1;
            }
            if (y == null)
            {
                return -1;
            }
            if (_UseGroup)
            {
                // The test is case-sensitive but the compare is not, so groups differing only in
                // case return 0 and end the comparison there.
                if (!x.Group.Equals(y.Group))
                {
                    return string.Compare(x.Group, y.Group, StringComparison.OrdinalIgnoreCase);
                }
            }
            if (_SortMode == AuditFunctionSortType.Custom)
            {
                // Functions missing from the list get -1 and sort ahead of those found in it.
                return IndexOf(x).CompareTo(IndexOf(y));
            }
            else if (_SortMode == AuditFunctionSortType.Name)
            {
                return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                if (x.Weight.IsEqualTo(y.Weight, 1e-12))
                {
                    // compare names if weight is equal
                    return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // sort highest weight first
                    return y.Weight.CompareTo(x.Weight);
                }
            }
        }
    }
}
