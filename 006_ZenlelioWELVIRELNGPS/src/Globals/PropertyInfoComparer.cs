using System.Collections.Generic;
using System.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals;

/// <summary>
/// Helper class for sorting properties
/// </summary>
public class PropertyInfoComparer : IComparer<PropertyInfo>
{
    /// <summary>
    /// Implements IComparer.Compare.
    /// Properties in base classes are sorted before properties in subclasses.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public int Compare(PropertyInfo x, PropertyInfo y)
    {
      return Comparison(x, y);
    }

    /// <summary>
    /// Comparison used by <see cref="Compare"/>
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static int Comparison(PropertyInfo x, PropertyInfo y)
    {
      // Properties of the same declaring type are ordered by name, with ordinal culture rules of
      // string.CompareTo.
      if (x.DeclaringType == y.DeclaringType)
        return x.Name.CompareTo(y.Name);

      // A property from a subclass sorts after one from its base class, so inherited properties
      // come first.
      if (x.DeclaringType.IsSubclassOf(y.DeclaringType))
        return 1;

      if (y.DeclaringType.IsSubclassOf(x.DeclaringType))
        return -1;

      // Declaring types on unrelated branches fall back to name order, so this ordering is not
      // guaranteed to be transitive across mixed hierarchies.
      return x.Name.CompareTo(y.Name);
    }

}
