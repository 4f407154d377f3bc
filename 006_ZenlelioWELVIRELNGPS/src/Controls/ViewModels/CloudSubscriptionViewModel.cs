/*
 * Exposes read-only subscription details (state, access, name, description and id), each read
 * straight from the model on every access.
 */
using CloudManagamentService;
using System;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class CloudSubscriptionViewModel : ViewModelBase<Subscription>
	{
		public CloudSubscriptionViewModel(Subscription model) : base(model)
		{
		}

		public SubscriptionState State => Model.State;
		public SubscriptionAccess Access => Model.Access;
		public string Name => Model.Name;
		public string Description => Model.Description;
		public Guid Id => Model.Id;
	}
}
