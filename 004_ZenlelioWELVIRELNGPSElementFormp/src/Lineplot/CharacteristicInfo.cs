/*
 * Wraps one integer index, which is set in the constructor and read-only afterwards.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot
{
    public class CharacteristicInfo
    {
        public CharacteristicInfo(int index)
        {
            Index = index;
        }



        #region Properties

        public int Index { get; }

        #endregion
    }
}
