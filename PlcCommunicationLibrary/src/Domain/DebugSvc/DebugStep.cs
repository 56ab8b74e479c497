/*
 * Lists the debugger stepping and resume actions as enum values.
 */
namespace PlcCommunicationLibrary.Domain.DebugSvc;


internal enum DebugStep
{
    dbg_StepInto,
    dbg_StepOut,
    dbg_StepOver,
    dbg_Resume,
    dbg_Continue
}
