/*
 * Turns an OutlierList into display rows. Out-of-tolerance details and missing-characteristic
 * details each become an OutlierViewModel carrying a localized status text. Items keeps only the
 * rows whose audit function is in the given set of names, compared case-insensitively.
 * OutlierViewModel copies its fields at construction, so later changes to a detail object are not
 * reflected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Audit;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels
{
   public class OutlierListViewModel : ViewModelBase<OutlierList>
   {
      private readonly HashSet<string> _ValidFunctions;
      private List<OutlierViewModel> _Outliers;
      private List<OutlierViewModel> _Missing;
      private List<OutlierViewModel> _Items;

      public OutlierListViewModel(OutlierList model, IEnumerable<string> validFunctions) : base(model)
      {
         // Case-insensitive, so a function named "ABC" matches a detail reporting "abc".
         // validFunctions must be non-null, since the HashSet constructor throws on null.
         _ValidFunctions = new HashSet<string>(validFunctions, StringComparer.OrdinalIgnoreCase);

         _Outliers = model.OutlierDetails.Select(o => new OutlierViewModel(o)).ToList();
         _Missing = model.MissingDetails.Select(o => new OutlierViewModel(o)).ToList();

         // Outliers come before Missing. Items is computed once here, so assigning Outliers or
         // Missing later does not change Items.
         _Items = _Outliers.Concat(_Missing).Where(o => _ValidFunctions.Contains(o.AuditFunction)).ToList();
      }

      public List<OutlierViewModel> Outliers
      {
         get => _Outliers;
         set => Set(ref _Outliers, value);
      }

      public List<OutlierViewModel> Missing
      {
         get => _Missing;
         set => Set(ref _Missing, value);
      }

      public List<OutlierViewModel> Items
      {
         get => _Items;
         set => Set(ref _Items, value);
      }
   }

   public class OutlierViewModel : GalaSoft.MvvmLight.ViewModelBase
   {
      private String _Name;
      private String _Path;
      private String _AuditFunction;
      private String _Status;

      /// <summary>
      /// Missing-characteristic detail; its status text is the Missing resource.
      /// </summary>
      public OutlierViewModel(CharacteristicDetail detail)
      {
         _Name = detail.Name;
         _Path = detail.DisplayPath;
         _AuditFunction = detail.AuditFunction;
         _Status = ResourceHelper.Get<AuditResources>(nameof(AuditResources.Missing));
      }

      /// <summary>
      /// Out-of-tolerance detail; its status text is the OutOfTolerance resource.
      /// </summary>
      public OutlierViewModel(OutlierDetail detail)
      {
         _Name = detail.OutlierName;
         _Path = detail.DisplayPath;
         _AuditFunction = detail.AuditFunction;
         _Status = ResourceHelper.Get<AuditResources>(nameof(AuditResources.OutOfTolerance));
      }

      public String Status
      {
         get => _Status;
      }

      public String AuditFunction
      {
         get => _AuditFunction;
      }

      public String Path
      {
         get => _Path;
      }

      public String Name
      {
         get => _Name;
      }
   }
}
