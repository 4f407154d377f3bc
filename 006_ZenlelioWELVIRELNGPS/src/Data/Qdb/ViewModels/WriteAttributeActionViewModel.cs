/*
 * Holds the editable state of one write attribute action: the chosen attribute definition, an
 * expression flag, and one typed value slot per attribute type. Choosing a definition reloads
 * either its catalog entries or its attribute type. The Value property routes reads and writes to
 * the expression, the catalog entry key or the slot that matches the type. ToWriteAction packs the
 * key, the expression flag and Value into a new model object. The constructor sets Definition
 * before IsExpression and Value, because Value's routing depends on the type and catalog state
 * that loading a definition sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
  public class WriteAttributeActionViewModel : ViewModelBase<WriteAttributeAction>
  {
    public WriteAttributeActionViewModel(WriteAttributeAction action, IEnumerable<AbstractAttributeDefinition> definitions, CatalogCollection catalogs)
      : base(action)
    {
      if (definitions == null)
      {
        throw new ArgumentNullException(nameof(definitions));
      }

      _Catalogs = catalogs ?? throw new ArgumentNullException(nameof(catalogs));
      // Every passed definition gets a view model, and the action's key is then looked up among
      // them. An unknown key leaves Definition null and IsValidAttributeDefinition false.
      definitions.ForEach(definition => AvailableDefinitions.Add(new AttributeDefinitionViewModel(definition)));
      Definition = AvailableDefinitions.FirstOrDefault(definition => definition.Key == action.Key);
      IsExpression = action.IsExpression;
      Value = action.Value;
    }

    public ObservableCollection<AttributeDefinitionViewModel> AvailableDefinitions { get; } = new ObservableCollection<AttributeDefinitionViewModel>();

    public ICommand SelectDefinitionCommand
    {
      // A new command instance is created on every read.
      get { return new Command<AttributeDefinitionViewModel>(ExecuteSelectDefinition); }
    }

    private void ExecuteSelectDefinition(AttributeDefinitionViewModel definition)
    {
      Definition = definition;
    }

    public AttributeDefinitionViewModel Definition
    {
      get { return _Definition; }
      set
      {
        // LoadDefinition runs only when Set reports a changed value.
        if (Set(ref _Definition, value))
        {
          LoadDefinition();
        }
      }
    }
    private readonly CatalogCollection _Catalogs;
    private AttributeType _Type;
    private bool _IsExpression;
    private bool _IsCatalog;
    private string _TextValue;
    private double? _FloatValue;
    private int? _IntValue;
    private string _Expression;
    private DateTime? _DateTimeValue;
    private CatalogEntryViewModel _CatalogValue;

    public AttributeType Type
    {
      get { return _Type; }
      private set { Set(ref _Type, value); }
    }

    public bool IsCatalog
    {
      get { return _IsCatalog; }
      private set { Set(ref _IsCatalog, value); }
    }

    public IReadOnlyList<CatalogEntryViewModel> CatalogEntries
    {
      get { return _CatalogEntries; }
      private set
      {
        if (Set(ref _CatalogEntries, value))
        {
          // IsCatalog follows whether entries exist, so null entries send Value back to the typed
          // slots.
          IsCatalog = _CatalogEntries != null;
        }
      }
    }

    public object Value
    {
      get
      {
        // Expression takes precedence over catalog, and catalog over type. For example, with
        // IsExpression true on a Float definition, this returns the Expression string.
        if (_IsExpression)
        {
          return Expression;
        }

        if (_IsCatalog)
        {
          // Yields the entry's key, not the entry view model.
          return CatalogValue?.Key;
        }

        switch (_Type)
        {
          case AttributeType.AlphaNumeric:
            return TextValue;

          case AttributeType.Float:
            return FloatValue;

          case AttributeType.Integer:
            return IntValue;

          case AttributeType.DateTime:
            return DateTimeValue;

          default:
            return null;
        }
      }
      set
      {
        if (_IsExpression)
        {
          Expression = value as string;
        }
        else if (_IsCatalog)
        {
          // Only a boxed short selects an entry; any other value, including a boxed int, leaves
          // the current entry in place.
          if (value is short)
          {
            var key = (short) value;
            // A key with no matching entry sets CatalogValue to null.
            CatalogValue = CatalogEntries.FirstOrDefault(entry => entry.Key == key);
          }
        }
        else
        {
          switch (_Type)
          {
            case AttributeType.AlphaNumeric:
              TextValue = value as string;
              break;

            case AttributeType.Float:
              // Casting with as to a nullable type gives null when the boxed value is of another
              // type, so a boxed int clears FloatValue.
              FloatValue = value as double?;
              break;

            case AttributeType.Integer:
              IntValue = value as int?;
              break;

            case AttributeType.DateTime:
              DateTimeValue = value as DateTime?;
              break;
            default:
              Value = null;
              break;
          }
        }
      }
    }

    public string TextValue
    {
      get { return _TextValue; }
      set { Set(ref _TextValue, value); }
    }

    public double? FloatValue
    {
      get { return _FloatValue; }
      set { Set(ref _FloatValue, value); }
    }

    public int? IntValue
    {
      get { return _IntValue; }
      set { Set(ref _IntValue, value); }
    }

    public DateTime? DateTimeValue
    {
      get { return _DateTimeValue; }
      set { Set(ref _DateTimeValue, value); }
    }

    public CatalogEntryViewModel CatalogValue
    {
      get { return _CatalogValue; }
      set { Set(ref _CatalogValue, value); }
    }

    public bool IsExpression
    {
      get { return _IsExpression; }
      set { Set(ref _IsExpression, value); }
    }

    public string Expression
    {
      get { return _Expression; }
      set { Set(ref _Expression, value); }
    }

    public bool IsValidAttributeDefinition
    {
      get { return _IsValidAttributeDefinition; }
      private set { Set(ref _IsValidAttributeDefinition, value); }
    }
    private bool _IsValidAttributeDefinition;
    private AttributeDefinitionViewModel _Definition;
    private IReadOnlyList<CatalogEntryViewModel> _CatalogEntries;

    public void UpdateAvailableDefinitions(IEnumerable<AbstractAttributeDefinition> definitions)
    {
      // Null definitions are dropped before AvailableDefinitions is synced against its view
      // models' Model values. The last lambda builds a view model for a definition that needs one.
      AvailableDefinitions.SyncWithExact(definitions.FilterNull().ToList(), vm => vm.Model, definition => new AttributeDefinitionViewModel(definition));
    }

    private void LoadDefinition()
    {
      var definition = _Definition?.Model;

      // A null definition marks the action invalid.
      IsValidAttributeDefinition = definition != null;

      if(definition is CatalogAttributeDefinition catalogAttributeDefinition)
      {
        // Looks the catalog up by the definition's catalog reference. Its first entry, or null if
        // it has none, becomes the default value.
        var catalog = _Catalogs[catalogAttributeDefinition.Catalog];
        CatalogEntries = catalog.CatalogEntries.Select(entry => new CatalogEntryViewModel(entry)).ToList();
        CatalogValue = CatalogEntries.FirstOrDefault();
      }
      else
      {
        CatalogEntries = null;
        // Non-catalog definitions use their own type. Anything that is not an AttributeDefinition,
        // including null, falls back to AlphaNumeric.
        Type           = (definition as AttributeDefinition)?.Type ?? AttributeType.AlphaNumeric;
        CatalogValue   = null;
      }
    }

    public WriteAttributeAction ToWriteAction()
    {
      // Without a definition, the key written is 0.
      return new WriteAttributeAction(_Definition?.Key ?? 0, IsExpression, Value);
    }
  }
}
