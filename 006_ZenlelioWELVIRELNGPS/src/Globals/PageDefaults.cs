/*
 * Keeps one set of default values for report pages, held either as a live Page or as a
 * WorkTemplate loaded from disk that has not yet been turned into a page. Load stores the template
 * and disposes any live page, and GetDefaultPage builds a page from the template on first request
 * and then drops the template. SetDefaultPage stores a copy of a given page, AssignDefaultValuesTo
 * copies the defaults onto another page, and Save writes them to Page\DefaultPage.wtx.
 */
using log4net;
using System;
using System.Reactive.Subjects;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    public sealed class PageDefaults
    {
        #region local variables

        private Page _DefaultPage;

        private WorkTemplate _DefaultPageTemplate;

        #endregion

        public bool HasDefaultPage { get => _DefaultPage != null || _DefaultPageTemplate != null; }

        public Page GetDefaultPage(IInstanceResolver instanceResolver)
        {
            if (_DefaultPageTemplate != null)
            {
                // The template is built into a page only once; clearing it makes later calls
                // return this same page and makes Save build its template from that page.
                _DefaultPage = (Page) _DefaultPageTemplate.GetInstance(instanceResolver);
                _DefaultPageTemplate = null;
            }
            return _DefaultPage;
        }

        public void SetDefaultPage(Page defaultPage, IInstanceResolver instanceResolver)
        {
            // The previous default page is disposed before it is replaced, and a null argument
            // just clears the live page.
            _DefaultPage?.Dispose();
            _DefaultPage = null;

            if (defaultPage != null)
            {
                // Values are copied into a newly resolved Page, so the stored default is a
                // separate instance from the caller's page.
                var newDefaultPage = instanceResolver.Resolve<Page>();
                InMemorySnapshot.AssignValues(defaultPage, newDefaultPage, instanceResolver);
                _DefaultPage = newDefaultPage;
            }            
        }

        public void AssignDefaultValuesTo(Page target, IInstanceResolver instanceResolver)
        {
            if (HasDefaultPage && target != null)
            {
                var defaultPage = GetDefaultPage(instanceResolver);
                target.AssignValues(defaultPage, true, instanceResolver);
                // A master page takes the default values but is left with no header, content or
                // footer children.
                if (target is MasterPage)
                {
                    target.Header.Children.Clear();
                    target.Content.Children.Clear();
                    target.Footer.Children.Clear();
                }
            }
        }

        internal void Save(string targetFolderPath)
        {
            if (HasDefaultPage)
            {
                // The folder path is prefixed as given, so it needs a trailing directory separator
                // for the file to land inside that folder.
                string defaultPageFilePath = $@"{targetFolderPath}Page\DefaultPage.wtx";
                string description = "Default values for pages";

                // A template that has not been consumed is saved as loaded; otherwise a template
                // is built from the live page.
                var pageTemplate = _DefaultPageTemplate != null ? _DefaultPageTemplate : WorkTemplate.FromPage(_DefaultPage, defaultPageFilePath, description, null, null);
                pageTemplate.Save(defaultPageFilePath, true);
            }
        }

        internal void Load(string sourceFolderPath, ILog log)
        {
            string defaultPageFilePath = $@"{sourceFolderPath}Page\DefaultPage.wtx";
            if (System.IO.File.Exists(defaultPageFilePath))
            {
                WorkTemplate defaultPageTemplate = WorkTemplate.Load(defaultPageFilePath);
                if (defaultPageTemplate != null)
                {
                    try
                    {
                        // A template newer than Report.SaveVersion is logged and skipped, which
                        // keeps the current defaults.
                        if (defaultPageTemplate.Version <= Report.SaveVersion)
                        {
                            _DefaultPage?.Dispose();
                            _DefaultPage = null;
                            _DefaultPageTemplate = defaultPageTemplate;
                        }
                        else
                        {
                            log.Info(string.Format("Skipping loading of local defaults for page (defaults have higher version: {0})", (object) defaultPageTemplate.Version));
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("Unable to load page defaults: " + ex.Message, ex);
                    }
                }
            }
        }
    }
}
