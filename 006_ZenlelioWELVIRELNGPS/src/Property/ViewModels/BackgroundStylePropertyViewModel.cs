/*
 * Lists the background styles a property grid can choose from, and keeps the selection in line
 * with the selected models. A nested scanner finds concrete BackgroundStyle subclasses marked with
 * a true Browsable attribute, in this assembly and in the assembly loaded as "Report.Elements". An
 * instance of each is made through its parameterless constructor, sorted by Name, and
 * DefaultBackgroundStyle is put first. Selection is matched by runtime type, never by the style's
 * own values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class BackgroundStylePropertyViewModel : EnumViewModelBase<BackgroundStyle>
    {
        private class BackgroundStyleScanner : Scanner
        {
            protected override Type[] ScanAssembly( System.Reflection.Assembly assembly )
            {
                // A type with no Browsable attribute at all is left out, as is one whose first
                // Browsable attribute is false.
                return (from t in assembly.GetTypes()
                        where !t.IsAbstract && t.IsSubclassOf( typeof( BackgroundStyle ) )
                        select new { t, atts = (BrowsableAttribute[])t.GetCustomAttributes( typeof( BrowsableAttribute ), true ) }
                        into a
                        where a.atts.Length > 0 && a.atts[0].Browsable
                        select a.t).ToArray();
            }

            protected override System.Reflection.Assembly[] ScannableAssemblies => new[] { GetType().Assembly, System.AppDomain.CurrentDomain.Load( "Report.Elements" ) };
        }

        private static readonly PiWeb.Common.Collections.TypeComparer<object> _TypeComparer = new PiWeb.Common.Collections.TypeComparer<object>();

        public BackgroundStylePropertyViewModel( IPropertyConnector model, IPropertyMetadata metadata = null )
           : base( model, metadata )
        {
            // HasDifferentValues is true when the models do not reduce to one distinct value under
            // the type comparer; value is then the shared value.
            HasDifferentValues = !CompareHelper.HasOneDistinctValue( Model.Values, out object value, _TypeComparer );

            var items = new List<IEnumItemViewModel>();
            foreach( Type type in new BackgroundStyleScanner().Scan() )
                items.Add( MakeItem( (BackgroundStyle)System.Activator.CreateInstance( type ), value ) );

            items = items.OrderBy( i => i.Name ).ToList();
            // It is inserted after sorting, so the default style always heads the list whatever
            // its name.
            items.Insert( 0, MakeItem( new DefaultBackgroundStyle(), value ) );
            Items = items;
        }

        protected override void RefreshRequested()
        {
            HasDifferentValues = !CompareHelper.HasOneDistinctValue( Model.Values, out object value, _TypeComparer );
            if( !HasDifferentValues )
            {
                // A null shared value gives a null type, so no item matches and the selection ends
                // up empty.
                Type selectedModelType = value?.GetType();
                SelectedItem = Items.FirstOrDefault( item => item.Model.GetType() == selectedModelType );
            }
            else
                SelectedItem = null;
        }

        private static IEnumItemViewModel MakeItem( BackgroundStyle backgroundStyle, object selectedValue )
        {
            // An item starts selected only when the shared value exists and has exactly this
            // style's runtime type.
            return new EnumItemViewModel( backgroundStyle, backgroundStyle.Name, default, backgroundStyle.Name, selectedValue != null && selectedValue.GetType() == backgroundStyle.GetType() );
        }
    }
}
