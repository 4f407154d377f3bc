/*
 * Groups elements with a connection type and a reference string, all set once in the constructor
 * and exposed read-only.
 */
namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class ElementConnection
    {
        public ElementConnection( Element[] elements, ConnectionType connectionType, string reference )
        {
            Elements = elements;
            ConnectionType = connectionType;
            Reference = reference;
        }

        public string Reference { get;}

        public Element[] Elements { get; }

        public ConnectionType ConnectionType { get;}
    }
}
