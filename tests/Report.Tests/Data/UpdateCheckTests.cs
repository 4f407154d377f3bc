using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.Globals;

namespace Report.Tests.Data
{
	/// <summary>The update check, against the update service's stand-in that offers no newer version.</summary>
	public class UpdateCheckTests
	{
		[Fact]
		public async Task AnUpdateCheckCancelledWhenItsDialogClosesRunsAgainOnTheNextCheck()
		{
			using (var closedDialog = new CancellationTokenSource())
			{
				closedDialog.Cancel();
				await UpdateHandler.CheckForUpdates(closedDialog.Token);
			}

			await UpdateHandler.CheckForUpdates(CancellationToken.None);

			Assert.Equal(UpdateHandler.CurrentVersion, UpdateHandler.UpdateVersion);
		}
	}
}
