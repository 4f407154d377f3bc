/*
 * Keeps a set of user-defined system variable descriptions that can be written to and read from
 * XML nodes and exported to or imported from an XML spreadsheet. A separate validator parses each
 * named variable's expression for the variable names it uses and builds a dependency graph from
 * them. It then runs a strongly-connected-component search on that graph to find self and cyclic
 * references. Finally it assigns each variable its first issue in a fixed priority order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.Globals
{
  /// <summary>
  /// Backed by a HashSet, so adding an item equal to one already present is ignored and enumeration
  /// order is not guaranteed.
  /// </summary>
  public class UserdefinedSystemVarsDescriptionCollection : IEnumerable<UserdefinedSystemVarDescription>, IExtendedSerializable, ISerializable, ICloneable
  {
    #region Fields (1)

    private readonly HashSet<UserdefinedSystemVarDescription> _UserdefinedSystemVarDescription = new HashSet<UserdefinedSystemVarDescription>();

    #endregion Fields

    #region Constructors (2)

    public UserdefinedSystemVarsDescriptionCollection()
    {
    }

    public UserdefinedSystemVarsDescriptionCollection(IEnumerable<UserdefinedSystemVarDescription> variables)
    {
      foreach (var variable in variables)
        Add(variable);
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// No post-processing is needed, since BeginDeserialization already cleared the set and
    /// Deserialize adds items directly.
    /// </summary>
    public void EndDeserialization(Version version)
    {
    }

    // Public Methods

    public void Add(UserdefinedSystemVarDescription value)
    {
      _UserdefinedSystemVarDescription.Add(value);
    }

    public void Clear()
    {
      _UserdefinedSystemVarDescription.Clear();
    }

    public object Clone()
    {
      return InMemorySnapshot.Clone(this, null);
    }

    /// <summary>
    /// Writes five string columns in the order Import reads them back by index 0 to 4.
    /// </summary>
    public void Export(string path)
    {
      DataTable sheetWithHeader = new DataTable();
      sheetWithHeader.BeginLoadData();
      sheetWithHeader.Columns.Add("Variable", typeof(string));
      sheetWithHeader.Columns.Add("Expression", typeof(string));
      sheetWithHeader.Columns.Add("Description", typeof(string));
      sheetWithHeader.Columns.Add("Writable", typeof(string));
      sheetWithHeader.Columns.Add("ValueList", typeof(string));

      foreach (var variable in this)
      {
        var row = new object[]
          {
                variable.VariableName,
                variable.VariableExpression,
                variable.VariableDescription,
                variable.IsWritable.ToString(),
              string.Join(Environment.NewLine, variable.ValueList)
          };
        sheetWithHeader.Rows.Add(row);
      }

      sheetWithHeader.EndLoadData();
      ExcelExporter.ExportXML(new DataView(sheetWithHeader), path);
    }

    public IEnumerator<UserdefinedSystemVarDescription> GetEnumerator()
    {
      return _UserdefinedSystemVarDescription.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _UserdefinedSystemVarDescription.GetEnumerator();
    }

    public void Import(string path, bool clear = true)
    {
      // Clearing happens before the file is read, so a failing import with clear set leaves the
      // collection empty; with clear false, imported rows are merged into existing ones.
      if (clear)
        Clear();

      DataTable sheetWithHeader = XmlSpreadSheetHelper.ImportXmlSpreadSheetFromFile(path, true);
      if (sheetWithHeader.Columns.Count < 5)
        throw new InvalidOperationException("The given file is broken: columns missing");

      for (var iRow = 0; iRow < sheetWithHeader.Rows.Count; iRow++)
      {
        var row = sheetWithHeader.Rows[iRow];
        // An empty or non-string cell falls back to "False"; any other text than "True"/"False"
        // (case-insensitive) makes bool.Parse throw.
        bool isWritable = bool.Parse(row[3] as string ?? "False");
        Add(new UserdefinedSystemVarDescription(isWritable)
        {
          VariableName = row[0] as string ?? string.Empty,
          VariableExpression = row[1] as string ?? string.Empty,
          VariableDescription = row[2] as string ?? string.Empty,
          ValueList = isWritable ? (row[4] as string ?? string.Empty).Split(new[] { Environment.NewLine }, StringSplitOptions.None) : new string[0],
        });
      }
    }

    public void Serialize(IWritableNode node)
    {
      // Each variable is wrapped in its own child node named so that Deserialize recognizes it
      // when reading back.
      foreach (var variable in _UserdefinedSystemVarDescription)
      {
        node.PushNode("UserdefinedSystemVarDescription");
        variable.Serialize(node);
        node.PopNode();
      }
    }

    // ISerializable Members 

    public bool Deserialize(IReadableNode node)
    {
      // Called once per child node; returning false signals that the node was not handled here.
      if (node.Name == "UserdefinedSystemVarDescription")
      {
        var commonExpression = new UserdefinedSystemVarDescription();
        node.Deserialize(commonExpression);
        _UserdefinedSystemVarDescription.Add(commonExpression);
        return true;
      }
      return false;
    }

    // IExtendedSerializable Members 

    public void BeginDeserialization(Version version)
    {
      // Clearing first makes deserialization replace the contents rather than append.
      this._UserdefinedSystemVarDescription.Clear();
    }

    #endregion Methods
  }

  /// <summary>
  /// Copies the variables once at construction, so later changes to the source sequence are not
  /// seen, and computes cyclic references lazily on the first FindAllIssues enumeration.
  /// </summary>
  public class UserdefinedSystemVarsDescriptionValidator
  {
    #region Fields

    /// <summary>
    /// ASCII identifier rule: a letter or underscore, then letters, digits or underscores; "_a1"
    /// matches, "1a" and "a-b" do not.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex ValidVariableNameRegex = new System.Text.RegularExpressions.Regex(@"^[_a-zA-Z][_a-zA-Z0-9]*$");

    private readonly IList<UserdefinedSystemVarDescription> _Variables;

    private IReadOnlyDictionary<UserdefinedSystemVarDescription, IList<UserdefinedSystemVarDescription>> _References;

    #endregion Fields

    #region Constructors (1)

    public UserdefinedSystemVarsDescriptionValidator(IEnumerable<UserdefinedSystemVarDescription> variables)
    {
      _Variables = variables.ToList();
    }

    #endregion Constructors

    #region Methods

    // Private Methods

    private static void GenerateUserDefinedVariableUsageDict(IEnumerable<UserdefinedSystemVarDescription> variables,
      IDictionary<UserdefinedSystemVarDescription, ISet<string>> usedVariablesDict)
    {
      // Unnamed variables and those whose expression has no parsed tree are left out, so they
      // never become graph vertices.
      foreach (var userVar in variables.Where(entry => !string.IsNullOrEmpty(entry.VariableName)).ToList())
      {
        var tree = userVar.Tree;
        if (tree == null) continue;

        var usageExtractor = new SystemExpressions.Semantics.VariableExtraction.VariableNameUsageExtractor();
        usageExtractor.DispatchCall(tree);
        usedVariablesDict.Add(userVar, usageExtractor.SystemVars);
      }
    }

    private static IReadOnlyDictionary<UserdefinedSystemVarDescription, IList<UserdefinedSystemVarDescription>> DetectCycles(
      IEnumerable<Globals.StronglyConnectedComponents.Vertex<UserdefinedSystemVarDescription>> graphNodes)
    {
      var resultComponents = new StronglyConnectedComponents.StronglyConnectedComponentFinder<UserdefinedSystemVarDescription>().DetectCycle(graphNodes);

      var result = new Dictionary<UserdefinedSystemVarDescription, IList<UserdefinedSystemVarDescription>>();
      foreach (var component in resultComponents)
      {
        foreach (var vertex in component)
        {
          // Only components that form a cycle or reference themselves are reported; all other
          // vertices are absent from the result.
          if (!component.HasSelfReference && !component.IsCycle)
            continue;

          var userVar = vertex.Value;

          IList<UserdefinedSystemVarDescription> cyclicVars;
          // Each member of a cyclic component maps to a list of every member, itself included; A
          // using B and B using A gives A→[A,B] and B→[A,B], while C using only C gives C→[C].
          if (!result.TryGetValue(userVar, out cyclicVars))
          {
            cyclicVars = new List<UserdefinedSystemVarDescription>();
            result[userVar] = cyclicVars;
          }
          foreach (var subVertex in component)
            cyclicVars.Add(subVertex.Value);
        }
      }

      return result;
    }

    private static IEnumerable<StronglyConnectedComponents.Vertex<UserdefinedSystemVarDescription>> BuildGraph(
      IDictionary<UserdefinedSystemVarDescription, ISet<string>> usedVariablesDict)
    {
      // One vertex per variable in the usage map, which holds only named variables with a parsed
      // tree.
      var graphNodes =
        usedVariablesDict.Select(dictEntry => new StronglyConnectedComponents.Vertex<UserdefinedSystemVarDescription> { Value = dictEntry.Key })
          .ToList();
      foreach (var graphNode in graphNodes)
      {
        foreach (var variableName in usedVariablesDict[graphNode.Value])
        {
          // Names that match no user variable, such as built-in system variables, add no edge;
          // with duplicate names, Find links to the first matching vertex.
          if (usedVariablesDict.Any(dictEntry => dictEntry.Key.VariableName.Equals(variableName)))
            graphNode.Dependencies.Add(graphNodes.Find(v => v.Value.VariableName.Equals(variableName)));
        }
      }
      return graphNodes;
    }

    public static bool IsValidateVariableName(string text)
    {
      // The text is trimmed before matching, so " a " is valid while an empty string is not.
      return ValidVariableNameRegex.IsMatch(text.Trim());
    }

    // Public Methods

    /// <summary> Checks for cylcic references between all user variables </summary>
    public static IReadOnlyDictionary<UserdefinedSystemVarDescription, IList<UserdefinedSystemVarDescription>> CheckforCyclicReferences(
      IEnumerable<UserdefinedSystemVarDescription> variables)
    {
      var usedVariablesDict = new Dictionary<UserdefinedSystemVarDescription, ISet<string>>();
      GenerateUserDefinedVariableUsageDict(variables, usedVariablesDict);
      var graphNodes = BuildGraph(usedVariablesDict);
      return DetectCycles(graphNodes);
    }

    /// <summary>
    /// Returns the first issue in check order, so a variable that is both cyclic and
    /// duplicate-named reports CyclicReference. A variable with both name and expression empty
    /// passes the first two checks and reports InvalidVariableName.
    /// </summary>
    public static UserdefinedSystemVarIssueState CheckForIssue(UserdefinedSystemVarDescription variable,
      IList<UserdefinedSystemVarDescription> variables, IList<UserdefinedSystemVarDescription> references)
    {
      if (string.IsNullOrEmpty(variable.VariableName) && !string.IsNullOrEmpty(variable.VariableExpression))
        return UserdefinedSystemVarIssueState.NoVariableName;

      if (!string.IsNullOrEmpty(variable.VariableName) && string.IsNullOrEmpty(variable.VariableExpression))
        return UserdefinedSystemVarIssueState.NoExpression;

      if (!IsValidateVariableName(variable.VariableName))
        return UserdefinedSystemVarIssueState.InvalidVariableName;

      if (variable.Tree == null)
        return UserdefinedSystemVarIssueState.InvalidExpression;

      // A single-entry list naming the variable itself is the self-reference case C→[C]; any other
      // non-empty list comes from a multi-member cycle.
      if (references != null && references.Count == 1 && ReferenceEquals(references[0], variable))
        return UserdefinedSystemVarIssueState.SelfReference;

      if (references != null && references.Count > 0)
        return UserdefinedSystemVarIssueState.CyclicReference;

      // The count includes the variable itself, so more than one match means another variable
      // shares the name.
      if (variables.Count(et => et.VariableName == variable.VariableName) > 1)
        return UserdefinedSystemVarIssueState.DuplicateVariableName;

      if (!variable.IsWritable)
      {
        // Duplicate expressions are only checked among read-only variables; writable ones may
        // share an expression.
        if (variables.Where(et => !et.IsWritable).Count(et => et.VariableExpression == variable.VariableExpression) > 1)
          return UserdefinedSystemVarIssueState.DuplicateExpression;
      }

      return UserdefinedSystemVarIssueState.None;
    }

    /// <summary>
    /// Yields lazily, one tuple per variable in the copied order, reusing the cycle map across
    /// enumerations.
    /// </summary>
    public IEnumerable<(UserdefinedSystemVarDescription variableDescription, UserdefinedSystemVarIssueState issue)> FindAllIssues()
    {
      if (_References == null)
        _References = CheckforCyclicReferences(_Variables);
      foreach (var variable in _Variables)
      {
        _References.TryGetValue(variable, out IList<UserdefinedSystemVarDescription> references);
        yield return (variable, CheckForIssue(variable, _Variables, references));
      }
    }

    public static bool IsErrorIssueState(UserdefinedSystemVarIssueState issue)
    {
      switch (issue)
      {
        case UserdefinedSystemVarIssueState.None:
        // A duplicate expression is reported but not treated as an error.
        case UserdefinedSystemVarIssueState.DuplicateExpression:
          return false;

        case UserdefinedSystemVarIssueState.NoVariableName:
        case UserdefinedSystemVarIssueState.NoExpression:
        case UserdefinedSystemVarIssueState.InvalidVariableName:
        case UserdefinedSystemVarIssueState.InvalidExpression:
        case UserdefinedSystemVarIssueState.SelfReference:
        case UserdefinedSystemVarIssueState.CyclicReference:
        case UserdefinedSystemVarIssueState.DuplicateVariableName:
          return true;

        default:
          // Any enum value not listed here throws rather than being silently classified.
          throw new ArgumentOutOfRangeException(nameof(issue), issue, null);
      }
    }

    #endregion Methods
  }
}
