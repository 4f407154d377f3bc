/*
 * Identifies linked objects by an int drawn from one process-wide counter guarded by a lock.
 * Create hands out 1, 2, 3 and so on, while Deserialize raises the counter past each id it reads
 * so new ids never reuse a loaded one. Equality, hashing and text form all use only the int.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
  public struct LinkID
  {
    #region Statics

    private static int _IDCounter;
    private static readonly object SyncObject = new object();

    /// <summary>
    /// Holds the struct's default value 0, which Create does not return while the counter counts up
    /// from 0.
    /// </summary>
    public static LinkID Empty = new LinkID(); 
    #endregion

    #region Fields

    private readonly int _Value;
    #endregion

    #region Ctors

    private LinkID(int id)
    {
      _Value = id;
    }

    #endregion

    #region Methods

    public static LinkID Create()
    {
      return new LinkID(GetNextId());
    }

    private static int GetNextId()
    {
      lock (SyncObject)
      {
        // Pre-increment means the first id issued is 1.
        return ++_IDCounter;
      }
    }

    public void Serialize(IWritableNode node, string name)
    {
      node.WriteIntegerElement(name, _Value);
    }

    public static LinkID Deserialize(IReadableNode node)
    {
      // Accepts the id either as a "LinkID" attribute or as the element's own integer content.
      int id = node.HasAttribute("LinkID") ? node.ReadIntegerAttribute("LinkID") : node.ReadIntegerElement();
      // Reading 7 while the counter is 3 sets it to 8, so the next Create returns 9; Math.Max
      // keeps the counter from ever moving down.
      AdjustIDCounter(id + 1);
      return new LinkID(id);
    }

    private static void AdjustIDCounter(int id)
    {
      lock (SyncObject)
      {
        _IDCounter = Math.Max(_IDCounter, id);
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is LinkID)
      {
        return ((LinkID)obj)._Value.Equals(_Value);
      }
      return false;
    }

    public bool Equals(LinkID obj)
    {
      return obj._Value.Equals(_Value);
    }

    public override int GetHashCode()
    {
      return _Value;
    }

    public override string ToString()
    {
      return _Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unlike Deserialize, Parse leaves the counter untouched.
    /// </summary>
    public static LinkID Parse(string id)
    {
      return new LinkID(int.Parse(id, CultureInfo.InvariantCulture));
    }

    #endregion

    #region Operators

    public static bool operator ==(LinkID id1, LinkID id2)
    {
      return id1._Value == id2._Value;
    }

    public static bool operator !=(LinkID id1, LinkID id2)
    {
      return id1._Value != id2._Value;
    }
    #endregion
  }
}
