/*
 * Runs a program and returns its standard output as a Result; the timeout defaults to 5000.
 */
using System.Threading.Tasks;
using FunctionalProgramming;

namespace Application;

public interface IRunProcess
{
    Task<Result<string>> RunWithStdOut(string applicationFileName, string arguments, int timeout = 5000);
}
