/*
 * Pairs a saga step's name with the asynchronous action that undoes that step.
 */
using System;
using System.Threading.Tasks;

namespace AgentModel.Implementations.Saga
{
    internal readonly struct Compensation
    {
        internal string StepName { get; }
        internal Func<Task> Func { get; }

        internal Compensation(string stepName, Func<Task> func)
        {
            StepName = stepName;
            Func = func;
        }
    }
}
