/*
 * Loads work template files with the .wtx extension from a directory and its direct
 * subdirectories, keeps those a subclass accepts, and returns them sorted by name. Scan runs
 * ScanCore on the root and then on each direct child directory, all adding to one list. ScanCore
 * loads files in parallel, but the results are added to the list on the calling thread.
 * IsValidTemplate is the subclass hook that filters loaded templates, and files that throw while
 * loading are skipped.
 */
namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using Zenlelio.WELVIREL.PiWeb.Common.Collections;

  /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_Skeleton" />
  public abstract class WorkTemplateScanner
  {
    /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_protected_field_log" />
    protected static readonly log4net.ILog log = log4net.LogManager.GetLogger("Scanner");
    /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_field__Dir" />
    private string _Dir;

    /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_protected_constructor_WorkTemplateScanner" />
    protected WorkTemplateScanner(string dir)
    {
      _Dir = dir;
    }

    /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_public_method_Scan" />
    public WorkTemplate[] Scan()
    {
      log.Debug("WorkTemplateScanner: Scanning directory '" + _Dir + "' for templates...");
      List<WorkTemplate> templates = new List<WorkTemplate>();
      DirectoryInfo directory = new DirectoryInfo(_Dir);
      // A missing directory is not an error: the empty list is sorted and an empty array is
      // returned.
      if (directory.Exists)
      {
        ScanCore(directory, templates);
        // Only one level of subdirectories is scanned, because ScanCore does not recurse.
        foreach (DirectoryInfo subdirectory in directory.GetDirectories())
        {
          ScanCore(subdirectory, templates);
        }
      }
      // The parallel loading gives no fixed file order, so this sort is what makes the result
      // order stable.
      templates.Sort(new WorkTemplateComparer());
      return templates.ToArray();
    }

    private void ScanCore(DirectoryInfo directory, List<WorkTemplate> templates)
    {
      // The caller's cultures are captured here so each parallel worker thread can load templates
      // under the same cultures.
      CultureInfo currentCulture = CultureInfo.CurrentCulture;
      CultureInfo currentUICulture = CultureInfo.CurrentUICulture;

      // scan files in parallel to gain more performance
      var loadedTemplates = directory.GetFiles("*.wtx").AsParallel()
                         .Select(file =>
                         {
                           // set thread to correct culture
                           Thread.CurrentThread.CurrentCulture = currentCulture;
                           Thread.CurrentThread.CurrentUICulture = currentUICulture;

                           // Null marks a skipped file, either one that failed to load or one the
                           // subclass rejected, and FilterNull drops it.
                           WorkTemplate result = null;
                           try
                           {
                             result = WorkTemplate.Load(file.FullName);
                             if (result != null && !IsValidTemplate(result))
                             {
                               result = null;
                             }
                           }
                           catch (System.Exception e)
                           {
                             if (log.IsDebugEnabled)
                             {
                               log.Debug("Error opening work template file: " + file, e);
                             }
                           }

                           return result;
                         })
                         .FilterNull();

      // The parallel query only runs when AddRange enumerates it, so the list is changed by one
      // thread only.
      templates.AddRange(loadedTemplates);
    }

    /// <include file="WorkTemplateScanner.ki.xmldoc" path="WorkTemplateScanner_protected_method_IsValidTemplate" />
    protected abstract bool IsValidTemplate(WorkTemplate template);

    private class WorkTemplateComparer : IComparer<WorkTemplate>
    {
      public int Compare(WorkTemplate x, WorkTemplate y)
      {
        // String.CompareTo compares by the current culture, so the sort order can depend on the
        // thread's culture.
        return x.Name.CompareTo(y.Name);
      }
    }
  }
}
