/*
 * Chooses the WPF template for a hyper-ref action view model. If the model's concrete type has a
 * HyperRefConfigurationEditorAttribute naming a view type, a template creating that view is built.
 * Otherwise DefaultDataTemplate is used.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
    public class HyperRefActionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is HyperRefActionViewModel hyperRefActionViewModel))
            {
                // Items that are not action view models get no template.
                return null;
            }

            // Only attributes declared directly on the model's type count, since inherit is false;
            // the first one wins.
            var viewAttribute = hyperRefActionViewModel.Model.GetType().GetCustomAttributes<HyperRefConfigurationEditorAttribute>(false).FirstOrDefault();

            if (viewAttribute?.ViewType != null)
            {
                return new DataTemplate { VisualTree = new FrameworkElementFactory(viewAttribute.ViewType) };
            }

            return DefaultDataTemplate;
        }
    }
}
