/*
 * Holds a set of keyword strings that is written as one "Keywords" node with a "Keyword" element
 * per value and is edited in the property grid through the view model named in the attribute.
 * Reading is a two-step protocol: BeginDeserialization empties the set, then Deserialize merges
 * the keywords of a matching node into it. Skipping the begin call would mix old and loaded
 * keywords. Two lists are equal when they hold the same strings in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
  [EditorProperty(PresenterType = typeof(NGPS.Property.ViewModels.KeywordListPropertyViewModel))]
  public class KeywordList : IExtendedSerializable, ISerializable
  {
    #region Ctors

    /// <summary>
    /// Initializes a new instance of the <see cref="KeywordList"/> class.
    /// </summary>
    public KeywordList()
    {
      Values = new HashSet<string>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeywordList"/> class.
    /// </summary>
    /// <param name="values">The values of the KeywordList.</param>
    public KeywordList(IEnumerable<string> values)
    {
      Values = new HashSet<string>(values);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the values of the KeywordList.
    /// </summary>
    /// <value>The values.</value>
    public HashSet<string> Values { get; }

    #endregion

    #region Object overrides

    public override string ToString()
    {
      // Sorting case-insensitively makes the text independent of hash order; for {"b", "A"} it
      // yields "A,b". The set itself compares case-sensitively, so "a" and "A" are both kept.
      return string.Join(",", Values.OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
    }

    public override bool Equals(object obj)
    {
      var keywordList = obj as KeywordList;
      // Order is ignored; null or any other type gives false.
      return keywordList != null && Values.SetEquals(keywordList.Values);
    }

    public override int GetHashCode()
    {
      return Values.GetHashCode();
    }

    #endregion

    #region Interface ISerializable

    public void Serialize(IWritableNode node)
    {
      // An empty list writes no node at all, so on reading the set simply stays empty after
      // BeginDeserialization.
      if (Values.Count > 0)
      {
        node.PushNode("Keywords");
        foreach (var element in Values)
        {
          node.WriteStringElement("Keyword", element);
        }
        node.PopNode();
      }
    }

    public bool Deserialize(IReadableNode node)
    {
      if (node.Name == "Keywords")
      {
        // UnionWith drops duplicate keywords read from the node.
        Values.UnionWith(node.ReadStringElementList());
        // Only a node named "Keywords" is consumed; any other name returns false.
        return true;
      }

      return false;
    }

    #endregion

    #region Interface IExtendedSerializable

    public void BeginDeserialization(Version version)
    {
      Values.Clear();
    }

    public void EndDeserialization(Version version)
    {
    }

    #endregion
  }
}
