using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Npgsql;
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.License;

namespace CoreServiceAPI.Controllers
{
    /// <summary>
    /// What the Core Service controllers share: the store's connection string, the error
    /// responses, the licence check, the core framework start-up and the saving of new runs.
    /// </summary>
    public static class ControllerCommon
    {
        /// <summary>
        /// Name of the connection string of the store (runs, recipes, log entries) in the
        /// service's configuration file.
        /// </summary>
        public const string DbConnectionStringName = "CoreServiceDatabase";

        private static readonly object InitializeLock = new object();
        private static bool coreInitialized;

        /// <summary>
        /// The store's connection string from the configuration file; null when it has none.
        /// </summary>
        public static string GetDbConnectionString()
        {
            return ConfigurationManager.ConnectionStrings[DbConnectionStringName]?.ConnectionString;
        }

        /// <summary>
        /// Ends the request: the caller gets HTTP 500 with the message as the body.
        /// </summary>
        public static void ThrowException(string message)
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent(message)
            });
        }

        /// <summary>
        /// The message followed by "Error Code: &lt;code&gt;", the form clients read the failure
        /// code from.
        /// </summary>
        public static string GetErrorMessage(string message, EMessagingFailureCode failureCode)
        {
            return message + " Error Code: <" + failureCode + ">";
        }

        /// <summary>
        /// Checks a licence for the service out of the licence server; without one the request
        /// ends with LICENSE_ERROR. The licence belongs to the machine, so the store is not needed
        /// for the check.
        /// </summary>
        public static void CheckLicense(string dbConnectionString)
        {
            try
            {
                using (var licenseManager = new LicenseManager(MachineLicenseInfo.Instance))
                {
                    licenseManager.TryCheckoutAppLicense(false);
                }
            }
            catch (LicenseException exception)
            {
                ThrowException(GetErrorMessage("No licence for the Core Service could be checked out: " + exception.Message,
                    EMessagingFailureCode.LICENSE_ERROR));
            }
        }

        /// <summary>
        /// Loads the core framework's formats, connectors and plug-ins once per process.
        /// </summary>
        public static void InitializeCore()
        {
            lock (InitializeLock)
            {
                if (coreInitialized)
                    return;
                CoreToolkitFactory.Instance.LoadAllTypes();
                coreInitialized = true;
            }
        }

        /// <summary>
        /// Saves a new queued run of the recipe. The run takes the given id (a new one when it is
        /// Guid.Empty), so the caller can follow it under the id it chose; a null or empty
        /// priority is the default priority.
        /// </summary>
        public static Run CreateAndSaveRun(
            Guid runId,
            string runMetadata,
            string dbConnectionString,
            Guid recipeId,
            bool recipeIsTemporary,
            string runPriority)
        {
            var run = new Run
            {
                Id = runId == Guid.Empty ? Guid.NewGuid() : runId,
                RecipeId = recipeId,
                RecipeIsTemporary = recipeIsTemporary,
                MetaData = runMetadata ?? string.Empty,
                Priority = string.IsNullOrEmpty(runPriority) ? Run.DefaultPriority : runPriority.ToLowerInvariant(),
                ServerName = Environment.MachineName,
                QueuedTime = DateTime.UtcNow,
            };

            using (var connection = new NpgsqlConnection(dbConnectionString))
            using (var command = new NpgsqlCommand(
                "INSERT INTO runs (run_pk, recipe_fk, temporary_recipe, status, priority, metadata, server_name, queued_date) " +
                "VALUES (@run_pk, @recipe_fk, @temporary_recipe, @status, @priority, @metadata, @server_name, @queued_date)", connection))
            {
                command.Parameters.AddWithValue("run_pk", run.Id);
                command.Parameters.AddWithValue("recipe_fk", recipeId == Guid.Empty ? (object)DBNull.Value : recipeId);
                command.Parameters.AddWithValue("temporary_recipe", recipeIsTemporary);
                command.Parameters.AddWithValue("status", run.Status);
                command.Parameters.AddWithValue("priority", run.Priority);
                command.Parameters.AddWithValue("metadata", run.MetaData);
                command.Parameters.AddWithValue("server_name", run.ServerName);
                command.Parameters.AddWithValue("queued_date", run.QueuedTime);
                connection.Open();
                command.ExecuteNonQuery();
            }

            run.IsPersisted = true;
            run.ResetDirty();
            return run;
        }
    }
}
