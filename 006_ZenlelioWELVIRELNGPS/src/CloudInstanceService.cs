using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CloudManagamentService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Reads the subscriptions of the signed-in user and their cloud instances from the cloud
	/// management service at <see cref="Url"/>. The cloud sign-in and management service are not
	/// part of this program, so no sign-in succeeds: the answer is always null, as for a cancelled
	/// sign-in.
	/// </summary>
	public class CloudInstanceService
	{
		public Uri Url { get; set; }

		/// <summary>
		/// Each subscription with its instances, or null when the sign-in did not succeed.
		/// </summary>
		public Task<IReadOnlyDictionary<Subscription, IReadOnlyList<CloudInstance>>> RequestSubscriptionInformationAsync(ILoginRequestHandler loginRequestHandler, CancellationToken cancellationToken)
		{
			if (loginRequestHandler == null)
				throw new ArgumentNullException(nameof(loginRequestHandler));

			cancellationToken.ThrowIfCancellationRequested();
			return Task.FromResult<IReadOnlyDictionary<Subscription, IReadOnlyList<CloudInstance>>>(null);
		}
	}
}
