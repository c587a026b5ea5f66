-- Core Service store: the deployed recipes, the automation runs and the log entries of each run.
-- Every statement can be run again on an existing store.

CREATE TABLE IF NOT EXISTS recipes (
    recipe_pk     uuid PRIMARY KEY,
    name          text NOT NULL UNIQUE,
    -- The recipe as XmlHelpers writes it: a CoreXmlFragment root holding the commands.
    contents      text NOT NULL,
    -- Recipes made for a single run (for example a watermark request); not listed.
    is_temporary  boolean NOT NULL DEFAULT false,
    modified_date timestamptz NOT NULL
);

CREATE TABLE IF NOT EXISTS runs (
    run_pk           uuid PRIMARY KEY,
    recipe_fk        uuid NULL REFERENCES recipes (recipe_pk) ON DELETE SET NULL,
    -- The run's recipe is removed when the run ends.
    temporary_recipe boolean NOT NULL DEFAULT false,
    -- queued, inprogress, completed, finwarn, finwitherr, error or killed.
    status           text NOT NULL,
    -- high, normal or low.
    priority         text NOT NULL,
    metadata         text NOT NULL DEFAULT '',
    server_name      text NOT NULL,
    queued_date      timestamptz NOT NULL,
    start_date       timestamptz NULL,
    finish_date      timestamptz NULL
);

CREATE INDEX IF NOT EXISTS runs_metadata ON runs (metadata);

CREATE TABLE IF NOT EXISTS log_entries (
    log_entry_pk bigserial PRIMARY KEY,
    run_fk       uuid NOT NULL REFERENCES runs (run_pk) ON DELETE CASCADE,
    message      text NOT NULL,
    log_date     timestamptz NOT NULL
);

CREATE INDEX IF NOT EXISTS log_entries_run ON log_entries (run_fk, log_date);
