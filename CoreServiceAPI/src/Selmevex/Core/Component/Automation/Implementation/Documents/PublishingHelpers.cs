/*
 * Keeps recipes as serialized XML rows in a PostgreSQL store and executes started runs one at a
 * time on a single background thread, made on first use. StartAutomationRun only queues the run id
 * with its connection string. The thread then claims each run by moving it from queued to in
 * progress, loads and executes its recipe, writes the final status, and deletes a temporary recipe
 * afterwards. While a recipe executes, RunLog forwards the framework's log messages into that
 * run's log_entries rows, so Begin and End must bracket each execution. Every store access opens
 * its own connection from the passed connection string.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Npgsql;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Automation.Implementation.Documents
{
    /// <summary>
    /// Publishes recipes to the store and runs them. Started runs execute one after the other on
    /// a background thread of this process: the recipe is read from the store, executed on a new
    /// CAD document, and the run's status and log entries record what happened.
    /// </summary>
    public static class PublishingHelpers
    {
        /// <summary>
        /// Each item is a run id and the connection string of the store it lives in. The queue is
        /// never completed, so the run thread waits on it for the life of the process.
        /// </summary>
        private static readonly BlockingCollection<Tuple<Guid, string>> StartedRuns = new BlockingCollection<Tuple<Guid, string>>();
        /// <summary>
        /// Guards only the creation of worker, so that concurrent first calls start exactly one run
        /// thread.
        /// </summary>
        private static readonly object WorkerLock = new object();
        private static Thread worker;

        /// <summary>
        /// Messages the core framework logs while a run executes go into that run's log.
        /// </summary>
        private static readonly RunLogTransport RunLog = new RunLogTransport();

        /// <summary>
        /// Stores the recipe under its name. With recipeId Guid.Empty a recipe of that name is
        /// overwritten, or a new one is made; recipeId then holds its id. A temporary recipe is
        /// kept for one run and is not listed with the deployed recipes.
        /// </summary>
        public static void UpdateOrOverwriteRecipe(
            string recipeName,
            ICadScriptDocument recipe,
            ref Guid recipeId,
            string dbConnectionString,
            bool isTemporary)
        {
            // The recipe is stored as the XML text of its IXmlSerializable form; ExecuteRecipe
            // reads it back the same way.
            string contents = XmlHelpers.GetXmlTextFromSerializableObject((IXmlSerializable)recipe);
            using (var connection = Open(dbConnectionString))
            {
                // With no id, a fresh id is inserted, but a name clash updates the existing row
                // instead, and RETURNING yields that row's old id. With an id, the row of that id
                // is updated, including its name, or inserted if it does not exist.
                var command = recipeId == Guid.Empty
                    ? new NpgsqlCommand(
                        "INSERT INTO recipes (recipe_pk, name, contents, is_temporary, modified_date) " +
                        "VALUES (@recipe_pk, @name, @contents, @is_temporary, @modified_date) " +
                        "ON CONFLICT (name) DO UPDATE SET contents = EXCLUDED.contents, is_temporary = EXCLUDED.is_temporary, " +
                        "modified_date = EXCLUDED.modified_date RETURNING recipe_pk", connection)
                    : new NpgsqlCommand(
                        "INSERT INTO recipes (recipe_pk, name, contents, is_temporary, modified_date) " +
                        "VALUES (@recipe_pk, @name, @contents, @is_temporary, @modified_date) " +
                        "ON CONFLICT (recipe_pk) DO UPDATE SET name = EXCLUDED.name, contents = EXCLUDED.contents, " +
                        "is_temporary = EXCLUDED.is_temporary, modified_date = EXCLUDED.modified_date RETURNING recipe_pk", connection);
                using (command)
                {
                    command.Parameters.AddWithValue("recipe_pk", recipeId == Guid.Empty ? Guid.NewGuid() : recipeId);
                    command.Parameters.AddWithValue("name", recipeName);
                    command.Parameters.AddWithValue("contents", contents);
                    command.Parameters.AddWithValue("is_temporary", isTemporary);
                    command.Parameters.AddWithValue("modified_date", DateTime.UtcNow);
                    // recipeId receives the id the statement returned. This differs from the
                    // generated one when an existing recipe of the same name was overwritten.
                    recipeId = (Guid)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Hands the saved run to the run thread, which executes it after the runs started before
        /// it.
        /// </summary>
        public static void StartAutomationRun(Run automationRun, string dbConnectionString)
        {
            lock (WorkerLock)
            {
                // The thread is made on the first call only. It is a background thread, so it does
                // not keep the process alive.
                if (worker == null)
                {
                    worker = new Thread(ExecuteStartedRuns) { IsBackground = true, Name = "Automation runs" };
                    worker.Start();
                }
            }

            // Added after the lock is released; runs execute in the order they are added, one at a
            // time.
            StartedRuns.Add(Tuple.Create(automationRun.Id, dbConnectionString));
        }

        private static void ExecuteStartedRuns()
        {
            // Set once on the run thread, before any run executes, so that framework logging from
            // this process reaches RunLog.
            LoggingDocument.Instance.SetApplicationType(LoggingApplicationType.SpawnedProcess);
            LoggingDocument.Instance.SetLoggingTransport(RunLog);
            foreach (var startedRun in StartedRuns.GetConsumingEnumerable())
            {
                // An exception here comes from ExecuteRun's own store access, since recipe
                // failures are caught inside it. Catching it keeps the thread alive for the runs
                // queued after this one.
                try
                {
                    ExecuteRun(startedRun.Item1, startedRun.Item2);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Run " + startedRun.Item1 + " could not be recorded: " + exception);
                }
            }
        }

        /// <summary>
        /// Executes a queued run; a run that is no longer queued (killed before it started) is
        /// left as it is.
        /// </summary>
        private static void ExecuteRun(Guid runId, string dbConnectionString)
        {
            Guid recipeId;
            bool temporaryRecipe;
            // The conditional update claims the run atomically: it changes a row only while the
            // status is still queued. A run killed before it started, or one that is not found,
            // returns no row and is skipped without any log entry.
            using (var connection = Open(dbConnectionString))
            using (var command = new NpgsqlCommand(
                "UPDATE runs SET status = @inprogress, start_date = @now WHERE run_pk = @run_pk AND status = @queued " +
                "RETURNING recipe_fk, temporary_recipe", connection))
            {
                command.Parameters.AddWithValue("inprogress", Run.StatusInProgress);
                command.Parameters.AddWithValue("queued", Run.StatusQueued);
                command.Parameters.AddWithValue("now", DateTime.UtcNow);
                command.Parameters.AddWithValue("run_pk", runId);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return;
                    // A run without a recipe gets Guid.Empty. UpdateOrOverwriteRecipe never stores
                    // that as an id, so ExecuteRecipe finds no recipe and returns Error.
                    recipeId = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
                    temporaryRecipe = reader.GetBoolean(1);
                }
            }

            AddLogEntry(dbConnectionString, runId, "Run " + runId + " started on server " + Environment.MachineName + ".");
            string status;
            try
            {
                status = ExecuteRecipe(dbConnectionString, runId, recipeId);
            }
            catch (Exception exception)
            {
                // Any exception from reading, deserializing or executing the recipe ends the run
                // with Error rather than leaving it in progress.
                AddLogEntry(dbConnectionString, runId, "The run failed: " + exception.Message);
                status = Run.StatusError;
            }

            int updated;
            // The end status is written only while the run is still in progress. If it was killed
            // meanwhile, no row changes, updated is 0, and the killed status stays.
            using (var connection = Open(dbConnectionString))
            using (var command = new NpgsqlCommand(
                "UPDATE runs SET status = @status, finish_date = @now WHERE run_pk = @run_pk AND status = @inprogress", connection))
            {
                command.Parameters.AddWithValue("status", status);
                command.Parameters.AddWithValue("now", DateTime.UtcNow);
                command.Parameters.AddWithValue("run_pk", runId);
                command.Parameters.AddWithValue("inprogress", Run.StatusInProgress);
                updated = command.ExecuteNonQuery();
            }

            AddLogEntry(dbConnectionString, runId, updated == 1
                ? "Run ended with status " + status + "."
                : "The recipe finished with status " + status + " after the run had been killed; the run stays killed.");

            // The is_temporary condition in the delete keeps the recipe if it was overwritten as a
            // deployed one while the run executed.
            if (temporaryRecipe && recipeId != Guid.Empty)
            {
                using (var connection = Open(dbConnectionString))
                using (var command = new NpgsqlCommand("DELETE FROM recipes WHERE recipe_pk = @recipe_pk AND is_temporary", connection))
                {
                    command.Parameters.AddWithValue("recipe_pk", recipeId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the recipe from the store and executes it; returns the run status its result
        /// gives.
        /// </summary>
        private static string ExecuteRecipe(string dbConnectionString, Guid runId, Guid recipeId)
        {
            string recipeName;
            string contents;
            using (var connection = Open(dbConnectionString))
            using (var command = new NpgsqlCommand("SELECT name, contents FROM recipes WHERE recipe_pk = @recipe_pk", connection))
            {
                command.Parameters.AddWithValue("recipe_pk", recipeId);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        AddLogEntry(dbConnectionString, runId, "The run has no recipe in the store.");
                        return Run.StatusError;
                    }

                    recipeName = reader.GetString(0);
                    contents = reader.GetString(1);
                }
            }

            // The text is read into a new CadScriptDocument through its IXmlSerializable
            // interface, mirroring how UpdateOrOverwriteRecipe wrote it.
            IXmlSerializable serializable = new CadScriptDocument();
            XmlHelpers.ReadXmlTextIntoSerializableObject(contents, ref serializable);
            var recipe = (CadScriptDocument)serializable;
            AddLogEntry(dbConnectionString, runId, string.Format(CultureInfo.InvariantCulture,
                "Executing recipe '{0}' ({1} commands).", recipeName, recipe.CommandCount));

            IScriptOutputArgs output;
            // Begin and End bracket only the execution, so framework messages logged in between
            // land in this run's log. The finally restores console output even when ExecuteScript
            // throws.
            RunLog.Begin(dbConnectionString, runId);
            try
            {
                output = recipe.ExecuteScript(new ProgressTracker(), null);
            }
            finally
            {
                RunLog.End();
            }

            // The problem arguments of all errors are flattened into one list, and each becomes
            // its own log entry.
            var problems = output.Errors.SelectMany(e => e.ProblemArguments).ToList();
            foreach (CommandArgumentProblems problem in problems)
            {
                AddLogEntry(dbConnectionString, runId, string.Format(CultureInfo.InvariantCulture,
                    "{0}: {1} action {2}: {3}", problem.ErrorCode, problem.CommandName, problem.ArgumentId, problem.ErrorMessage));
            }

            // The overall error message is logged only when no individual problem was, so a
            // failure already explained by its problems is not logged twice.
            if (!output.Success && problems.Count == 0 && !string.IsNullOrEmpty(output.ErrorMessage))
                AddLogEntry(dbConnectionString, runId, "Error: " + output.ErrorMessage);

            // A failed execution gives CompletedWithError whatever its problems. A successful one
            // gives CompletedWithWarning when any problem is classed Warning, else Completed;
            // thrown exceptions become Error in the caller.
            if (!output.Success)
                return Run.StatusCompletedWithError;
            return problems.Any(p => p.ErrorCode == ECommandErrorClassification.Warning)
                ? Run.StatusCompletedWithWarning
                : Run.StatusCompleted;
        }

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        private static NpgsqlConnection Open(string dbConnectionString)
        {
            var connection = new NpgsqlConnection(dbConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Each entry is a separate insert on its own connection with no surrounding transaction,
        /// so entries written before a later failure remain in the store.
        /// </summary>
        private static void AddLogEntry(string dbConnectionString, Guid runId, string message)
        {
            using (var connection = Open(dbConnectionString))
            using (var command = new NpgsqlCommand(
                "INSERT INTO log_entries (run_fk, message, log_date) VALUES (@run_fk, @message, @log_date)", connection))
            {
                command.Parameters.AddWithValue("run_fk", runId);
                command.Parameters.AddWithValue("message", message);
                command.Parameters.AddWithValue("log_date", DateTime.UtcNow);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Receives what the core framework logs in this process (as a spawned process, its
        /// messages go to the logging transport) and adds it to the log of the run that executes.
        /// </summary>
        private sealed class RunLogTransport : ILoggingTransport
        {
            /// <summary>
            /// Set by Begin and kept after End; only runId decides where messages go.
            /// </summary>
            private string dbConnectionString;
            private Guid runId;

            public void Begin(string connectionString, Guid executingRunId)
            {
                dbConnectionString = connectionString;
                runId = executingRunId;
            }

            public void End()
            {
                runId = Guid.Empty;
            }

            public void TransportLogMessage(LoggingLevel level, string topic, string message)
            {
                // Outside Begin and End there is no run to log to, so the message goes to standard
                // output with its level.
                if (runId == Guid.Empty)
                {
                    Console.Out.WriteLine(level + ": " + message);
                    return;
                }

                AddLogEntry(dbConnectionString, runId, level + ": " + message);
            }
        }
    }
}
