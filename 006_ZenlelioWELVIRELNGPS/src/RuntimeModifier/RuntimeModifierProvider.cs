/*
 * Creates the runtime modifier object for an element, based on the RuntimeModifierAttribute on the
 * element's type or an inherited one. Without the attribute the result is null. Types that
 * implement IRuntimeModifier come from the instance resolver and then get the element and
 * messenger through ApplyContext. Any other type is built by Activator, which passes those two
 * values to its constructor. Either way the result is cast to INotifyPropertyChanged, so a type
 * that does not implement it fails with InvalidCastException.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.RuntimeModifier
{
   public class RuntimeModifierProvider : IRuntimeModifierProvider
   {
      private readonly IInstanceResolver _InstanceResolver;

      public RuntimeModifierProvider( IInstanceResolver instanceResolver )
      {
         _InstanceResolver = instanceResolver ?? throw new ArgumentNullException( "instanceResolver" );
      }

      private static Type GetRuntimeModifierType( Element.Element element )
      {
         // The inherit flag lets a subclass use the modifier declared on a base element type.
         var attribute = (RuntimeModifierAttribute)Attribute.GetCustomAttribute( element.GetType(), typeof( RuntimeModifierAttribute ), true );
         return attribute?.ViewModelType;
      }

      private INotifyPropertyChanged CreateRuntimeModifierUsingInstanceResolver( Type runtimeModifierType, Element.Element element, IMessenger messenger )
      {
         var runtimeModifier = (IRuntimeModifier)_InstanceResolver.Resolve( runtimeModifierType );
         // A resolved instance is built without the element, so the context has to be applied
         // before it is returned.
         runtimeModifier.ApplyContext( element, messenger );
         return (INotifyPropertyChanged)runtimeModifier;
      }

      private static INotifyPropertyChanged CreateRuntimeModifierUsingActivator( Type runtimeModifierType, Element.Element element, IMessenger messenger )
      {
         // This needs a public constructor taking the element and messenger; without one Activator
         // throws MissingMethodException.
         return (INotifyPropertyChanged)Activator.CreateInstance( runtimeModifierType, element, messenger );
      }

      public INotifyPropertyChanged GetRuntimeModifier( Element.Element element, IMessenger messenger )
      {
         if( element == null )
            throw new ArgumentNullException( "element" );

         Type runtimeModifierType = GetRuntimeModifierType( element );
         if( runtimeModifierType == null )
            return null;

         if( typeof( IRuntimeModifier ).IsAssignableFrom( runtimeModifierType ) )
            return CreateRuntimeModifierUsingInstanceResolver(runtimeModifierType, element, messenger);

         return CreateRuntimeModifierUsingActivator(runtimeModifierType, element, messenger);
      }
   }
}
