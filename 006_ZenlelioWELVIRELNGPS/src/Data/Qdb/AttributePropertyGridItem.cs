/*
 * A grid entry that points to one attribute by its ushort key; the converter creates it with the
 * parameterless constructor and then sets Key.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public class AttributePropertyGridItem : AttributePropertyGridEntry
    {
        #region Constructors

        public AttributePropertyGridItem(ushort key)
        {
            this.Key = key;
        }

        public AttributePropertyGridItem()
        {            
        }

        #endregion

        #region Properties

        public ushort Key
        {
            get;
            set;
        }

        #endregion
    }
}
