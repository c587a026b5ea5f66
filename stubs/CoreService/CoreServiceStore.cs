// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the
// stand-in's own work on the store (006's schema.sql) for the routes it answers.
using System;
using System.Collections.Generic;
using System.IO;
using Npgsql;
using CoreServiceAPI.Controllers;
using Selmevex.Core.Component.Automation.Implementation.Documents;

namespace CoreServiceStandIn
{
    /// <summary>
    /// A run as the clients read it (GET runs).
    /// </summary>
    public class RunInfo
    {
        public string runId { get; set; }
        public string runStatus { get; set; }
        public string runPriority { get; set; }
        public string runMetaData { get; set; }
        public DateTime runQueuedTime { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DateTime? runStart { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DateTime? runFinish { get; set; }
        public string serverName { get; set; }
    }

    /// <summary>
    /// One line of a run's log (GET logs).
    /// </summary>
    public class LogMessage
    {
        public string Message { get; set; }
    }

    public enum KillResult
    {
        NoSuchRun,
        AlreadyEnded,
        Killed,
    }

    /// <summary>
    /// Reads and changes the recipes, runs and log entries in the store.
    /// </summary>
    public static class CoreServiceStore
    {
        private const string RunColumns = "run_pk, status, priority, metadata, queued_date, start_date, finish_date, server_name";

        private static string ConnectionString => ControllerCommon.GetDbConnectionString();

        /// <summary>
        /// Creates the tables of 006's schema.sql that the store lacks.
        /// </summary>
        public static void CreateSchema(string dbConnectionString)
        {
            string schema;
            using (Stream stream = typeof(ControllerCommon).Assembly.GetManifestResourceStream("CoreServiceAPI.Database.schema.sql"))
            using (var reader = new StreamReader(stream))
                schema = reader.ReadToEnd();
            using (var connection = Open(dbConnectionString))
            using (var command = new NpgsqlCommand(schema, connection))
                command.ExecuteNonQuery();
        }

        private static NpgsqlConnection Open(string dbConnectionString = null)
        {
            var connection = new NpgsqlConnection(dbConnectionString ?? ConnectionString);
            connection.Open();
            return connection;
        }

        #region Recipes

        /// <summary>
        /// Stores the recipe text as given, replacing a recipe of the same name.
        /// </summary>
        public static void DeployRecipe(string name, string contents)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand(
                "INSERT INTO recipes (recipe_pk, name, contents, is_temporary, modified_date) VALUES (@recipe_pk, @name, @contents, false, @now) " +
                "ON CONFLICT (name) DO UPDATE SET contents = EXCLUDED.contents, is_temporary = false, modified_date = EXCLUDED.modified_date", connection))
            {
                command.Parameters.AddWithValue("recipe_pk", Guid.NewGuid());
                command.Parameters.AddWithValue("name", name);
                command.Parameters.AddWithValue("contents", contents);
                command.Parameters.AddWithValue("now", DateTime.UtcNow);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The stored text of the recipe, or null when there is no recipe of that name.
        /// </summary>
        public static string GetRecipe(string name, out Guid recipeId)
        {
            recipeId = Guid.Empty;
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT recipe_pk, contents FROM recipes WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("name", name);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    recipeId = reader.GetGuid(0);
                    return reader.GetString(1);
                }
            }
        }

        /// <summary>
        /// The stored text of the recipe with this id, or null when there is none.
        /// </summary>
        public static string GetRecipe(Guid recipeId, out string name)
        {
            name = null;
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT name, contents FROM recipes WHERE recipe_pk = @recipe_pk", connection))
            {
                command.Parameters.AddWithValue("recipe_pk", recipeId);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    name = reader.GetString(0);
                    return reader.GetString(1);
                }
            }
        }

        /// <summary>
        /// The deployed recipes (not the temporary ones made for a single run), by name.
        /// </summary>
        public static List<KeyValuePair<Guid, string>> ListRecipes()
        {
            var recipes = new List<KeyValuePair<Guid, string>>();
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT recipe_pk, name FROM recipes WHERE NOT is_temporary ORDER BY name", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    recipes.Add(new KeyValuePair<Guid, string>(reader.GetGuid(0), reader.GetString(1)));
            }

            return recipes;
        }

        public static bool DeleteRecipe(string name)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand("DELETE FROM recipes WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("name", name);
                return command.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region Runs

        public static RunInfo GetRun(Guid runId)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT " + RunColumns + " FROM runs WHERE run_pk = @run_pk", connection))
            {
                command.Parameters.AddWithValue("run_pk", runId);
                using (var reader = command.ExecuteReader())
                    return reader.Read() ? ReadRun(reader) : null;
            }
        }

        /// <summary>
        /// The runs with this metadata, and this status when one is given, oldest first.
        /// </summary>
        public static List<RunInfo> GetRuns(string metaData, string status)
        {
            var runs = new List<RunInfo>();
            using (var connection = Open())
            using (var command = new NpgsqlCommand(
                "SELECT " + RunColumns + " FROM runs WHERE metadata = @metadata" +
                (string.IsNullOrEmpty(status) ? "" : " AND status = @status") + " ORDER BY queued_date", connection))
            {
                command.Parameters.AddWithValue("metadata", metaData ?? string.Empty);
                if (!string.IsNullOrEmpty(status))
                    command.Parameters.AddWithValue("status", status.ToLowerInvariant());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        runs.Add(ReadRun(reader));
                }
            }

            return runs;
        }

        private static RunInfo ReadRun(NpgsqlDataReader reader)
        {
            return new RunInfo
            {
                runId = reader.GetGuid(0).ToString(),
                runStatus = reader.GetString(1),
                runPriority = reader.GetString(2),
                runMetaData = reader.GetString(3),
                runQueuedTime = reader.GetDateTime(4).ToLocalTime(),
                runStart = reader.IsDBNull(5) ? (DateTime?)null : reader.GetDateTime(5).ToLocalTime(),
                runFinish = reader.IsDBNull(6) ? (DateTime?)null : reader.GetDateTime(6).ToLocalTime(),
                serverName = reader.GetString(7),
            };
        }

        /// <summary>
        /// Kills a run that has not ended. A run whose recipe is executing is marked killed at
        /// once; the command it is in is not interrupted, and its result no longer changes the
        /// run's status.
        /// </summary>
        public static KillResult KillRun(Guid runId, out string status)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                using (var select = new NpgsqlCommand("SELECT status FROM runs WHERE run_pk = @run_pk FOR UPDATE", connection, transaction))
                {
                    select.Parameters.AddWithValue("run_pk", runId);
                    status = select.ExecuteScalar() as string;
                }

                if (status == null)
                    return KillResult.NoSuchRun;
                if (status != Run.StatusQueued && status != Run.StatusInProgress)
                    return KillResult.AlreadyEnded;

                using (var update = new NpgsqlCommand(
                    "UPDATE runs SET status = @killed, finish_date = @now WHERE run_pk = @run_pk", connection, transaction))
                {
                    update.Parameters.AddWithValue("killed", Run.StatusKilled);
                    update.Parameters.AddWithValue("now", DateTime.UtcNow);
                    update.Parameters.AddWithValue("run_pk", runId);
                    update.ExecuteNonQuery();
                }

                AddLogEntry(connection, transaction, runId, "Run killed on request while it was " + status + ".");
                transaction.Commit();
                return KillResult.Killed;
            }
        }

        /// <summary>
        /// Ends a run that the stand-in carried out itself: its status becomes the one given
        /// (completed, or error when the work could not be done) and the messages say what
        /// happened.
        /// </summary>
        public static void EndRun(Guid runId, string status, params string[] messages)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (string message in messages)
                    AddLogEntry(connection, transaction, runId, message);
                using (var update = new NpgsqlCommand(
                    "UPDATE runs SET status = @status, start_date = @now, finish_date = @now WHERE run_pk = @run_pk", connection, transaction))
                {
                    update.Parameters.AddWithValue("status", status);
                    update.Parameters.AddWithValue("now", DateTime.UtcNow);
                    update.Parameters.AddWithValue("run_pk", runId);
                    update.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }

        #endregion

        #region Logs

        /// <summary>
        /// The run's log, oldest entry first; null when there is no such run.
        /// </summary>
        public static List<LogMessage> GetLog(Guid runId)
        {
            if (GetRun(runId) == null)
                return null;
            var log = new List<LogMessage>();
            using (var connection = Open())
            using (var command = new NpgsqlCommand(
                "SELECT message FROM log_entries WHERE run_fk = @run_fk ORDER BY log_date, log_entry_pk", connection))
            {
                command.Parameters.AddWithValue("run_fk", runId);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        log.Add(new LogMessage { Message = reader.GetString(0) });
                }
            }

            return log;
        }

        private static void AddLogEntry(NpgsqlConnection connection, NpgsqlTransaction transaction, Guid runId, string message)
        {
            using (var command = new NpgsqlCommand(
                "INSERT INTO log_entries (run_fk, message, log_date) VALUES (@run_fk, @message, @log_date)", connection, transaction))
            {
                command.Parameters.AddWithValue("run_fk", runId);
                command.Parameters.AddWithValue("message", message);
                command.Parameters.AddWithValue("log_date", DateTime.UtcNow);
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
