/*
 * Keeps per-table view settings (column order, visibility and width, group-by keys and boolean
 * options) in dictionaries keyed by table name, and persists them as XML in the user settings
 * directory. Tables is the serialized surface: its getter flattens the dictionaries into Table
 * records, and its setter refills them, which is how Load copies a deserialized instance into this
 * one. Edits stay in memory until Save is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals;

[XmlRoot("TableColumnSettings")]
public class TableColumnSettings
{
	private static readonly ILog Log = LogManager.GetLogger("TableColumnSettings");

    [XmlIgnore]
    public string FileName { get; } = "TableColumnSettings.xml";

    #region Implementation

    /// <summary>
    /// Column lists per table, in display order; a key here is what Contains and the Tables getter
    /// count as a configured table.
    /// </summary>
    private Dictionary<string, List<Column>> _TableColumns = new Dictionary<string, List<Column>>();
    /// <summary>
    /// Only non-empty group-by arrays are stored; setting null or an empty array removes the entry.
    /// </summary>
    private Dictionary<string, string[]> _GroupBy = new Dictionary<string, string[]>();

    private readonly Dictionary<string, Option[]> _Options = new Dictionary<string, Option[]>();

    #region Init

    public TableColumnSettings()
    {
    }

    public TableColumnSettings(string filename)
    {
      if (filename == null)
        throw new ArgumentNullException("filename");

      if (filename.Length <= 0)
        throw new ArgumentException("filename must be a valid file name", "filename");

      FileName = filename;
    }

    #endregion Init

    #region Management

    [XmlIgnore]
    public static TableColumnSettings Settings
    {
      get
      {
        // Created and loaded on first access from PlannerTableConfig.xml, not the default file
        // name; later accesses return the same edited instance.
        if (_Settings == null)
        {
          _Settings = new TableColumnSettings("PlannerTableConfig.xml");
          _Settings.Load();
        }

        return _Settings;
      }
    }

    #endregion Management

    #region Reading

    [XmlIgnore]
    public IEnumerable<Column> this[string tableKey]
    {
      get { return Contains(tableKey) ? _TableColumns[tableKey] : new List<Column>(0); }
    }

    #endregion Reading

    #endregion Implementation

    [Browsable(false)]
    [XmlElement]
    public Table[] Tables
    {
      set
      {
        // Columns and group-by are cleared first, so an assignment replaces them; options are only
        // set or removed for each incoming table.
        _TableColumns.Clear();
        _GroupBy.Clear();

        if (value == null)
          return;

        foreach (Table table in value)
        {
          // A table without columns gets no column entry, but its group-by and options are still
          // applied.
          if (table.Columns != null && table.Columns.Length > 0)
            _TableColumns[table.Key] = new List<Column>(table.Columns);

          SetGroupCondition(table.Key, table.GroupBy);
          SetOptions(table.Key, table.Options);
        }
      }
      get
      {
        List<Table> tables = new List<Table>();

        // Only tables that have columns are emitted, so the group-by or options of a table without
        // columns are not written by Save.
        foreach (string tableKey in _TableColumns.Keys)
          tables.Add(new Table(tableKey, _TableColumns[tableKey].ToArray(), GetGroupCondition(tableKey), GetOptions(tableKey)));

        return tables.ToArray();
      }
    }

    #region Operations

    public bool Contains(string tableKey)
    {
      return _TableColumns.ContainsKey(tableKey);
    }

    /// <summary>
    /// Removes only the columns; the table's group-by and options remain.
    /// </summary>
    public void ClearTable(string tableKey)
    {
      _TableColumns.Remove(tableKey);
    }

    public void AddColumn(string tableKey, Column column)
    {
      if (!Contains(tableKey))
        _TableColumns[tableKey] = new List<Column>();

      _TableColumns[tableKey].Add(column);
    }

    public void AddColumns(string tableKey, IEnumerable<Column> columns)
    {
      if (!Contains(tableKey))
        _TableColumns[tableKey] = new List<Column>();

      _TableColumns[tableKey].AddRange(columns);
    }

    public void SetGroupCondition(string tableName, string[] groupByKeys)
    {
      if (groupByKeys != null && groupByKeys.Length > 0)
        _GroupBy[tableName] = groupByKeys;
      else
        _GroupBy.Remove(tableName);
    }

    // returns null if no groupby is configured.
    public string[] GetGroupCondition(string tableName)
    {
      return _GroupBy.ContainsKey(tableName) ? _GroupBy[tableName] : null;
    }

    // returns null if no options are configured.
    public Option[] GetOptions(string tableName)
    {
      return _Options.ContainsKey(tableName) ? _Options[tableName] : null;
    }

    // returns false if not defined
    public Boolean GetOption(string tableName, string key)
    {
      // Null, if tableName was not found
      var options = _Options.ContainsKey(tableName) ? _Options[tableName] : null;
      // An unknown table and an unknown key both read as false, the same as an option explicitly
      // set to false.
      if (options == null) return false;
      // Null, if key was not found
      return options.FirstOrDefault(o => String.Equals(o.Key, key))?.Value ?? false;
    }

    /// <summary>
    /// Works on a list copy of the stored array. Because Option is a class, changing an existing
    /// entry's Value also changes the shared object, and the new array is then stored. For example,
    /// {A=true} with B set to false becomes {A=true, B=false}.
    /// </summary>
    public void SetOption(string tableName, string key, bool value)
    {
      // Null, if tableName was not found
      var options = _Options.ContainsKey(tableName) ? _Options[tableName].ToList() : null;

      if (options != null)
      {
        if (options.Any(o => String.Equals(o.Key, key)))
          options.First(o => String.Equals(o.Key, key)).Value = value;
        else
          options.Add(new Option() { Key = key, Value = value });
        SetOptions(tableName, options.ToArray());
      }
      else
        SetOptions(tableName, new[] { new Option() { Key = key, Value = value } });

    }


    public void SetOptions(string tableName, Option[] options)
    {
      if (options != null && options.Length > 0)
        _Options[tableName] = options;
      else
        _Options.Remove(tableName);
    }

    public void SetColumnWidth(string tableKey, string columnKey, int width)
    {
      // An unknown table or column key leaves everything unchanged.
      if (!Contains(tableKey))
        return;

      int index = 0;

      // Column is a struct, so the first match is replaced by a new Column inserted at the same
      // index, which keeps the order. Looping over a ToArray copy allows the list to change during
      // the loop.
      foreach (Column column in _TableColumns[tableKey].ToArray())
      {
        if (column.Key == columnKey)
        {
          _TableColumns[tableKey].Remove(column);
          _TableColumns[tableKey].Insert(index, new Column(column.Key, column.Visible, width));

          return;
        }

        index++;
      }
    }

    #endregion Operations

    #region Load/Save

    public struct Table
    {
      [XmlAttribute]
      public string Key { get; set; }

      [XmlElement]
      public Column[] Columns { get; set; }

      [XmlElement]
      public string[] GroupBy { get; set; }

      [XmlElement]
      public Option[] Options { get; set; }

      public Table(string key, Column[] columns, string[] groupBy, Option[] options)
      {
        Key = key;
        Columns = columns;
        GroupBy = groupBy;
        Options = options;
      }
    }

    public struct Column
    {
      [XmlAttribute]
      public string Key { get; set; }

      [XmlAttribute]
      public bool Visible { get; set; }

      [XmlElement]
      public int? Width { get; set; }

      public Column(string key, bool visible, int width)
      {
        Key = key;
        Visible = visible;
        Width = width;
      }
    }

    public class Option
    {
      [XmlAttribute]
      public string Key { get; set; }
      [XmlAttribute]
      public bool Value { get; set; }
    }

    private static TableColumnSettings _Settings;

    public void Load()
    {
      // The directory and file name are joined by plain concatenation, so the directory value must
      // end in a separator.
      string filepath = Directories.PiWebUserSettingsDir + FileName;

      try
      {
        if (!File.Exists(filepath))
          return;

        using var fis = new FileStream(filepath, FileMode.Open, FileAccess.Read);
        // Deserializes into a separate instance, then copies its tables in through the Tables
        // setter.
        TableColumnSettings loadedSettings = SerializationHelper.GetObject<TableColumnSettings>(fis);
        Tables = loadedSettings.Tables;
      }
      catch (FileNotFoundException)
      {
        if (Log.IsDebugEnabled)
        {
          Log.Debug($"No table column settings found in .{filepath}");
        }
      }
      catch (Exception ex)
      {
        if (Log.IsErrorEnabled)
        {
          Log.Error("Unable to load table column settings.", ex);
        }
      }
    }

    public void Save()
    {
      string filepath = Directories.PiWebUserSettingsDir + FileName;

      try
      {
        // FileMode.Create overwrites any existing file. Tables is the only member written, because
        // the others are XmlIgnore, get-only or static.
        using var fs = new FileStream(filepath, FileMode.Create, FileAccess.Write);
        SerializationHelper.WriteXML(fs, this);
      }
      catch (Exception ex)
      {
        if (Log.IsErrorEnabled)
        {
          Log.Error("Unable to save table column settings in " + filepath, ex);
        }
      }
    }
    #endregion Load/Save
  }
