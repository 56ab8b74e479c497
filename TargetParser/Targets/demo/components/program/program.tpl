<prog_call>    PROGRAM %instance_name%_instance WITH %task_name% : %instance_name%;</prog_call>
