/*
 * Defines a hyperlink action that performs one of the built-in navigation steps chosen by
 * NavigationType. It does this by posting a SimpleNavigationMessage to the execution context's
 * messenger. The navigation type is the action's only state: it picks the localized description
 * and display text, decides equality and hashing, and is stored as an enum element after the base
 * class's data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	/// <summary>
	/// Provides basic navigation actions within the application.
	/// </summary>
	[HyperRefConfigurationEditorAttribute(typeof(SimpleNavigationHyperRefActionViewModel), typeof(SimpleNavigationHyperRefActionEditor))]
	[I18NDescriptionAttribute("Name", typeof(SimpleNavigationHyperRefAction))]
	public class SimpleNavigationHyperRefAction : HyperRefAction
	{
		public SimpleNavigationHyperRefAction()
			: base()
		{ }

		#region Properties
		#region Description

		public override string Description
		{
			get
			{
				// The resource key is the enum member's name, looked up among the
				// SimpleNavigationType resources. ToString shows this value when it is not empty.
				return ResourceHelper.Get<SimpleNavigationType>(NavigationType.ToString());
			}
		}

		#endregion

		#region NavigationType

		public SimpleNavigationType NavigationType
		{
			get;
			set;
		}

		#endregion
		#endregion

		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				// Unlike the shell action, a failed send is logged and then rethrown, wrapped in a
				// new exception that carries the localized message, so the caller sees the error.
				context.Messenger.Send(new SimpleNavigationMessage(NavigationType));
			}
			catch (Exception exception)
			{
				Log.Error(ResourceHelper.Format<SimpleNavigationHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<SimpleNavigationHyperRefAction>(NavigationType.ToString()), exception.GetBaseException().Message), exception);
				throw new Exception(ResourceHelper.Format<SimpleNavigationHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<SimpleNavigationHyperRefAction>(NavigationType.ToString()), exception.GetBaseException().Message), exception);
			}

			return Task.FromResult(true);
		}

		public override string ToString(Element.Element ownerElement)
		{
			string description = this.Description;
			// An empty or missing resource entry for the navigation type falls back to the base
			// class's text.
			if (string.IsNullOrEmpty(description))
				return base.ToString(ownerElement);

			return description;
		}

		#region Object interface
		public override int GetHashCode()
		{
			// Hashing and equality use only NavigationType, so two actions of the same type are
			// interchangeable.
			return this.NavigationType.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as SimpleNavigationHyperRefAction);
		}

		public bool Equals(SimpleNavigationHyperRefAction other)
		{
			return (other != null) && (other.NavigationType == this.NavigationType);
		}
		#endregion

		#region Serialization

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);
			node.WriteEnumElement<SimpleNavigationType>("NavigationType", this.NavigationType);
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Base-class elements take precedence. Only a NavigationType element is consumed here,
			// and false tells the caller that the node was not handled.
			if (base.Deserialize(node))
				return true;

			if (node.Name == "NavigationType")
			{
				this.NavigationType = node.ReadEnumElement<SimpleNavigationType>();
				return true;
			}

			return false;
		}

		#endregion
	}
}
