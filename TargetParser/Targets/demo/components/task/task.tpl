<task_decl>    TASK %instance_name% (INTERVAL := T#10ms, PRIORITY := 1);</task_decl>
