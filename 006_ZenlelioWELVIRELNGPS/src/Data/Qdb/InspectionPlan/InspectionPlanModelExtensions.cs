using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{
    /// <summary>
    /// Extension methods to simplify the common operations to MultiInspectionPlanModels more comfortable.
    /// </summary>
    public static class InspectionPlanModelExtensions
    {
        /// <summary>
        /// Returns all the Guids of the entity with the provided UUID from all sub models of the provided model.
        /// </summary>
        /// <param name="model">The model to search a matching GUID to the one that was provided.</param>
        /// <param name="uuid">The GUID (GUID of an entity) that is searched for alternate GUIDs (Same GUID but in different sub models).</param>
        public static HashSet<Guid> FindAlternativeGuids(this IAbstractInspectionPlanModel model, Guid uuid)
        {
            // Returns an empty set when the model has no entity with this uuid.
            var guidSet = new HashSet<Guid>();

            var entity = model[uuid];
            if (entity is null)
            {
                return guidSet;
            }

            // The requested uuid is always included once the entity exists, even when no sub model
            // matches.
            guidSet.Add(uuid);

            // Check if the model is a multi model and try to find an entity
            // in each sub model
            if (model is not IMultiInspectionPlanModel multiModel)
            {
                return guidSet;
            }

            // Sub models are matched by path rather than uuid, because the same entity can carry
            // different uuids in different sub models.
            var path = entity.Path;

            foreach (var childModel in multiModel.ChildModels)
            {
                var alternativeEntity = childModel[path];
                if (alternativeEntity is not null)
                {
                    // If we found an entity with the same path
                    // then we recursively search the GUIDs of this entity
                    guidSet.UnionWith(childModel.FindAlternativeGuids(alternativeEntity.Uuid));
                }
            }

            return guidSet;
        }

        /// <summary>
        /// Throws when the service cannot be reached. An empty URL or a null connection skips the
        /// test silently.
        /// </summary>
        public static void CheckConnection(DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler)
        {
            if (string.IsNullOrEmpty(connection?.DatabaseUrl))
            {
                return;
            }

            using (var ds = qualityDatabaseFactory.CreateQualityDatabase(connection, loginRequestHandler, DatabaseConnectionTimeouts.DefaultTestTimeout))
            {
                bool isPkiDataService = connection.ClientAuthenticationMode == ClientAuthenticationMode.ClientIndependentLogin || connection.ClientAuthenticationMode == ClientAuthenticationMode.ClientIndependentLoginWithNoPromptForAuthenticationUri;

                try
                {
                    // Uses the short default test timeout first. A retry follows only on a
                    // timeout.
                    AwaitSynchronously(() => ds.DataServiceRest.GetServiceInformation(CancellationToken.None));
                }
                catch (TimeoutException)
                {
                    if (isPkiDataService)
                    {
                        // pki-dataservice is confirmed to have a longer latency when starting a new backend
                        // this problem cannot be ignored during the connection test with the existing time limits
                        // -> retry the modification one more time with an extended time limit if this is a pki-dataservice
                        using var pkiDataServiceHelper = qualityDatabaseFactory.CreateQualityDatabase(connection, loginRequestHandler, DatabaseConnectionTimeouts.DefaultPkiTestTimeout);
                        AwaitSynchronously(() => pkiDataServiceHelper.DataServiceRest.GetServiceInformation(CancellationToken.None));
                    }
                    else
                    {
                        // Rethrows and keeps the original stack trace for services that do not use
                        // the PKI login.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Waits synchronously for the task
        /// </summary>
        /// <param name="task">The task completion to be awaited</param>
        private static void AwaitSynchronously(Func<Task> task)
        {
            try
            {
                task().Wait();
            }
            catch (AggregateException exception)
            {
                // NOTE: This is done to mimick the behavior of await itself and to provide the correct, "unwrapped",
                // exception.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }

    }
#nullable restore
}
