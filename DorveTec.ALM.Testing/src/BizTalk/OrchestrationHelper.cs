/*
 * Changes the status of orchestrations in one BizTalk application through the ExplorerOM catalog.
 * One method starts every orchestration that is not already started, and the other unenlists the
 * orchestration with a given full name. Each method opens its own catalog on the management
 * database and matches the application by exact name before saving each change.
 */
using System.Linq;
using Microsoft.BizTalk.ExplorerOM;

namespace DorveTec.ALM.Testing.BizTalk
{
    public class OrchestrationHelper
    {
        /// <summary>
        /// Default used when callers omit connectionString: the local server's biztalkmgmtdb with
        /// Windows integrated security.
        /// </summary>
        private const string BtsConnection = "Server=.;Database=biztalkmgmtdb;integrated security=sspi;";
        
        /// <summary>
        ///     Start all the orchestrations in a BizTalk application
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="connectionString">Connection string for the BizTalk management database</param>
        public static void StartAllOrchestrations(string applicationName, string connectionString = BtsConnection)
        {
            using (var catalog = new BtsCatalogExplorer { ConnectionString = connectionString })
            {
                // The query runs lazily in the foreach and skips orchestrations already Started;
                // an unmatched application name yields nothing, so nothing is saved.
                var queryOrchestration =
                    from application in catalog.Applications.Cast<Application>()
                    where application.Name == applicationName
                    from orchestration in
                        application.Orchestrations.Cast<BtsOrchestration>()
                            .Where(orchestration => orchestration.Status != OrchestrationStatus.Started)
                    select orchestration;

                foreach (var orchestration in queryOrchestration)
                {
                    orchestration.Status = OrchestrationStatus.Started;
                    // Saving inside the loop commits each orchestration's start separately rather
                    // than as one batch.
                    catalog.SaveChanges();
                }
            }
        }

        /// <summary>
        ///     Unenlist an orchestration
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="orchestrationName">Name of the orchestration</param>
        /// <param name="connectionString">Conectino string for the BizTalk management database</param>
        public static void UnenlistOrchestration(string applicationName,string orchestrationName, string connectionString = BtsConnection)
        {
            using (var catalog = new BtsCatalogExplorer { ConnectionString = connectionString })
            {
                // Matches on FullName, so callers must pass the qualified orchestration name, not
                // the short one.
                var queryEnlisted =
                    from application in catalog.Applications.Cast<Application>()
                    where application.Name == applicationName
                    from orchestration in application.Orchestrations.Cast<BtsOrchestration>().Where(orchestration => orchestration.FullName == orchestrationName)
                    select orchestration;

                foreach (var orchestration in queryEnlisted)
                {
                    orchestration.Status = OrchestrationStatus.Unenlisted;
                    catalog.SaveChanges();
                    // Stops after the first match, so each call unenlists at most one
                    // orchestration.
                    break;
                }
            }
        }
    }
}
