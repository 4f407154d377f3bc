using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: AssemblyCompany("Example Metrology Company")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyTitle("")]

[assembly: AssemblyDescription("")]

[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: XmlnsPrefix("http://schemas.reporting.example/PiWeb/2014/Reporting/app-global", "app")]
[assembly: XmlnsPrefix("http://schemas.reporting.example/PiWeb/2014/Reporting/data-servicequdelity", "policy-serviceparameter")]
[assembly: XmlnsPrefix("http://schemas.reporting.example/PiWeb/2014/Reporting/data-servicequdelityquality-criterion", "qdbqualitycriterion")]
[assembly: XmlnsPrefix("http://schemas.reporting.example/PiWeb/2014/Reporting/data-servicequdelitysortingparameter", "policy-sortingparameter")]

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
