-- The queued works get their planned and last run times (RepQueuedWorker reads and writes
-- execution_date and last_execution).
ALTER TABLE internalqueuedworks ADD COLUMN IF NOT EXISTS execution_date TIMESTAMP;
ALTER TABLE internalqueuedworks ADD COLUMN IF NOT EXISTS last_execution TIMESTAMP;
