/* Start-up of the target %target_ID%, firmware %MinimalFirmwareVersion% or later, project %project_ID% revision %project_rev%. */
const long min_firmware = %MinimalFirmwareVersionInt%;
