-- Tasks: Task_11_5's clean-up drops task, barreent_13_03 adds task.traite2 and BarreEnt_14_02
-- points barreent.no_task at task(no_task).
CREATE TABLE IF NOT EXISTS task (
	no_task BIGINT NOT NULL PRIMARY KEY
);
