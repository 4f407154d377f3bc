using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals;

public static class StylingHelper
{
#region Implementation

  /// <summary>
  /// Caps the number of retries for style properties whose target appeared only after an earlier
  /// pass, so the loop always ends.
  /// </summary>
  private  const int MaxRoundTrips = 5;

  /// <summary>
  /// Descriptors are matched by invariant name plus connector type; the hash is computed once
  /// because both values are fixed at construction.
  /// </summary>
  private class EditorDescriptorKey
  {
    private readonly string _Name;
    private readonly System.Type _Type;
    private readonly int _Hash;

    private EditorDescriptorKey(EditorDescriptor descriptor)
    {
      _Name = descriptor.InvariantName;
      _Type = descriptor.Model.ConnectorType;
      _Hash = _Name.GetHashCode() ^ _Type.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      var that = obj as EditorDescriptorKey;
      return that != null && _Name == that._Name && _Type == that._Type;
    }

    public override int GetHashCode()
    {
      return _Hash;
    }

    public static implicit operator EditorDescriptorKey(EditorDescriptor descriptor)
    {
      return new EditorDescriptorKey(descriptor);
    }
  }

  private class EditorDescriptorMap
  {
    private readonly IDictionary<EditorDescriptorKey, EditorDescriptor> _Descriptors;

    public EditorDescriptorMap(IEnumerable<EditorDescriptor> descriptors)
    {
      _Descriptors = new Dictionary<EditorDescriptorKey, EditorDescriptor>();
      // When several target descriptors share a key, the last one wins.
      foreach (EditorDescriptor descriptor in descriptors)
        _Descriptors[descriptor] = descriptor;
    }

    public EditorDescriptor this[EditorDescriptorKey key]
    {
      get
      {
        EditorDescriptor descriptor;
        // A missing key returns null, which callers treat as "no matching target".
        _Descriptors.TryGetValue(key, out descriptor);
        return descriptor;
      }
    }
  }
#endregion Implementation

    public delegate ISerializable CloneDelegate(ISerializable source);

  /// <summary>
  ///   Applies style from <paramref name="sourceElement" /> to <paramref name="targetElement" />.
  /// </summary>
  /// <param name="sourceElement"> The source element. </param>
  /// <param name="targetElement"> The target element. </param>
  /// <param name="cloningHandler"> Delegate used to clone element properties. </param>
  /// <returns> True, if any property has been applied. </returns>
  /// <remarks>
  ///   Values are copied only for style properties.
  ///   The style-applying algorith goes as follows:<br />
  ///   For each property source, start searching target of the same name. if target has a child with the same name,
  ///   start another search for properties inside then. If (stylable) properties exist with the same name in both source
  ///   and target, the stylable ones are copied. If not, the procedure is repeated with sub properties.
  /// </remarks>
  public static bool ApplyStyle(object sourceElement, object targetElement, CloneDelegate cloningHandler)
    => ApplyStyle(new ObjectWrapperPropertyConnector<object>(sourceElement), new ObjectWrapperPropertyConnector<object>(targetElement), cloningHandler, true);

  private static bool ApplyStyle(IPropertyConnector source, IPropertyConnector target, CloneDelegate cloningHandler, bool skipNameCheck = false)
  {
	  bool success = false;

    // source might be a list connector (e.g. a list of fonts) - handle list entries independently
    foreach (IPropertyConnector sourceEntry in ExtractConnectors(source))
    {
      var sourceDescriptors = DefaultPropertyParser.MakeEditorsFromProperties(sourceEntry);

      // we enable skipNameCheck only for non-List properties, that means properties with a single nested
      // property (e.g. a property called Shape that has a single nested property called Shape for backwards
      // compatibility). This is not strictly necessary, but since List properties and all their nested properties
      // are generated automatically through reflection they should not be able to differ in name and we can skip that
      // costly check.
      IPropertyConnector targetEntry = (sourceEntry.Name != null && !skipNameCheck) ? FindNamedChild(target, sourceEntry.Name) : target;

      if (targetEntry == null)
        continue;

      // A target that is a list is styled entry by entry; null entries are skipped.
      foreach (IPropertyConnector checkedTarget in targetEntry.ExtractConnectors().FilterNull())
      {
        var targetDescriptors = DefaultPropertyParser.MakeEditorsFromProperties(checkedTarget);
        ISet<EditorDescriptorKey> unappliedDescriptors = new HashSet<EditorDescriptorKey>();
        bool wasApplied = ApplyStyleToDescriptors(sourceDescriptors, targetDescriptors,
          cloningHandler, ref unappliedDescriptors);

		// The result is true if any property was applied in the first pass; later retry passes do
		// not change it.
		success |= wasApplied;

        int roundTrips = 0;

        // Applying a style can create new target properties, so the target descriptors are rebuilt
        // and only the still unapplied keys are retried, as long as the last pass applied
        // something.
        while (wasApplied && unappliedDescriptors.Count > 0 && roundTrips++ < MaxRoundTrips)
        {
          targetDescriptors = DefaultPropertyParser.MakeEditorsFromProperties(checkedTarget);
          var filter = unappliedDescriptors;
          unappliedDescriptors = new HashSet<EditorDescriptorKey>();
          wasApplied = ApplyStyleToDescriptors(sourceDescriptors, targetDescriptors, cloningHandler,
            ref unappliedDescriptors, filter);
        }
      }
    }
	  return success;
  }

  private static bool ApplyStyleToDescriptors(IEnumerable<EditorDescriptor> sourceDescriptors,
    IEnumerable<EditorDescriptor> targetDescriptors, CloneDelegate cloningHandler,
    ref ISet<EditorDescriptorKey> unappliedDescriptors, ISet<EditorDescriptorKey> filter = null)
  {
    bool applied = false;
    var targetDescriptorMap = new EditorDescriptorMap(targetDescriptors);

    // In retry passes only descriptors left unapplied earlier are considered; a parent stays in
    // the filter through its unapplied children.
    if (filter != null)
      sourceDescriptors = sourceDescriptors.Where(desc => filter.Contains(desc));

    foreach (EditorDescriptor sourceDescriptor in sourceDescriptors)
    {
      EditorDescriptor targetDescriptor = targetDescriptorMap[sourceDescriptor];

      if (targetDescriptor != null)
      {
        if (sourceDescriptor.IsStyleProperty)
        {
          CopyDescriptorValue(sourceDescriptor, targetDescriptor, cloningHandler);
          applied = true;
        }

        if (sourceDescriptor.Children != null && targetDescriptor.Children != null)
        {
          int oldCount = unappliedDescriptors.Count;
          applied |= ApplyStyleToDescriptors(sourceDescriptor.Children, targetDescriptor.Children,
            cloningHandler, ref unappliedDescriptors, filter);

          // If any child stayed unapplied, the parent is recorded too so the filter lets the retry
          // walk back down to that child.
          if (oldCount < unappliedDescriptors.Count)
            unappliedDescriptors.Add(sourceDescriptor);
        }
      }
      else if (sourceDescriptor.IsStyleProperty)
      {
        // Only style properties without a target are remembered for retry; non-style ones are
        // dropped.
        unappliedDescriptors.Add(sourceDescriptor);
      }
    }

    return applied;
  }

  private static void CopyDescriptorValue(EditorDescriptor sourceDescriptor, EditorDescriptor targetDescriptor, CloneDelegate cloningHandler)
  {
    // as ApplyStyle() above, but for each list item here:
    if (!ApplyStyle(sourceDescriptor.Model, targetDescriptor.Model, cloningHandler))
    {
      // source can actually be a list, for example List<...> Shape
      if (sourceDescriptor.Model.ChildCount == 1)
      {
        // A model with a single child is copied as a whole value.
        CopyValue(sourceDescriptor.Model, targetDescriptor.Model, cloningHandler);
        return;
      }

      foreach (IPropertyConnector sourceEntry in sourceDescriptor.Model.ExtractConnectors())
      {
        // Each list entry is copied to the target child of the same name; a missing child gives
        // null and CopyValue then does nothing.
        IPropertyConnector targetEntry = FindNamedChild(targetDescriptor.Model, sourceEntry.Name);
        CopyValue(sourceEntry, targetEntry, cloningHandler);
      }
    }
  }

  private static IEnumerable<IPropertyConnector> ExtractConnectors(this IPropertyConnector source)
  {
    // Only more than one child counts as a list; a connector with zero or one child is returned
    // itself.
    if (source.ChildCount > 1)
      for (int i = 0; i < source.ChildCount; i++)
        yield return source.GetChild(i);
    else
      yield return source;
  }

  private static IPropertyConnector FindNamedChild(this IPropertyConnector connector, string childName)
  {
    for (int ordinal = 0; ordinal < connector.ChildCount; ordinal++)
    {
      IPropertyConnector child = connector.GetChild(ordinal);

      if (child.Name == childName)
        return child;
    }

    return null;
  }

  private static void CopyValue(IPropertyConnector source, IPropertyConnector target, CloneDelegate cloningHandler)
  {
    // Values are only copied between connectors of the same runtime type; otherwise the target is
    // left unchanged.
    if (target != null && source != null && source.GetType() == target.GetType())
    {
      // ICloneable is preferred, then the supplied clone delegate, so the target does not share a
      // mutable instance with the source; other values are assigned by reference.
      var cloneable = source.Value as System.ICloneable;
      if (cloneable != null)
      {
        target.Value = cloneable.Clone();
        return;
      }

      var serializable = source.Value as ISerializable;
      if (serializable != null)
      {
        target.Value = cloningHandler(serializable);
        return;
      }

      target.Value = source.Value;
    }
  }
}
