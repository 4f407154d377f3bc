/*
 * Base for comparers that order measurement views by a value each subclass derives in CalcValue,
 * after Update has handed it the current data binding. Compare puts views without a value last. It
 * compares the values and reverses the result for descending order, and it breaks ties by view
 * name. SortOrder, descending by default, is the only state kept here, and it is compared, hashed
 * and serialized alongside the subclass data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement
{
    public abstract class MeasurementComparer : IComparer<IMeasurementView>, ISerializable
    {
        public abstract string GetName(IInspectionPlanLookupService inspectionPlanService);

        public abstract void Update(IDataBindingSource dataBindingSource);
        protected abstract object CalcValue(IMeasurementView entity);

        protected MeasurementComparer()
        {
            SortOrder = ListSortDirection.Descending;
        }

        public ListSortDirection SortOrder { get; set; }

        /// <summary>
        /// Equality needs the exact same runtime type, so two different subclasses are never equal
        /// even with the same SortOrder. Subclasses add their own fields on top.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = obj is MeasurementComparer;

            if (result)
            {
                result &= GetType() == obj.GetType();
                result &= ((MeasurementComparer)obj).SortOrder == SortOrder;
            }

            return result;
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ SortOrder.GetHashCode();
        }

        public int Compare(IMeasurementView x, IMeasurementView y)
        {
            if (x != null && y != null)
            {
                object xValue = CalcValue(x);
                object yValue = CalcValue(y);

                if (xValue == null && yValue == null)
                    return 0;

                // Null values sort after every value in both directions, because these returns
                // come before the descending negation.
                if (xValue == null)
                    return 1;

                if (yValue == null)
                    return -1;

                int result;
                // Strings go through StringLogicalComparer, other IComparable values compare
                // directly, and anything else compares by its ToString text.
                if (xValue is string xValueString)
                    result = StringLogicalComparer.Default.Compare(xValueString, (string)yValue);
                else if (xValue is IComparable xValueComparable)
                    result = xValueComparable.CompareTo(yValue);
                else
                    result = StringLogicalComparer.Default.Compare(xValue.ToString(), yValue.ToString());
                

                // Ties fall back to the view names in ascending order, which SortOrder does not
                // negate. Example: descending with values 3 and 5 gives 3.CompareTo(5) = -1,
                // negated to 1, so the view with 5 comes first.
                if (result == 0)
                    result = StringLogicalComparer.Default.Compare(x.Name, y.Name);
                else if (SortOrder == ListSortDirection.Descending)
                    result = -result;

                return result;
            }

            return 0;
        }

        public virtual void Serialize(IWritableNode node)
        {
            node.WriteEnumElement("SortOrder", SortOrder);
        }

        /// <summary>
        /// Returns true only for the SortOrder node. Subclasses call this first and handle their
        /// own nodes when it returns false.
        /// </summary>
        public virtual bool Deserialize(IReadableNode node)
        {
            if (node.Name == "SortOrder")
            {
                SortOrder = node.ReadEnumElement<ListSortDirection>();
                return true;
            }

            return false;
        }
    }
}
