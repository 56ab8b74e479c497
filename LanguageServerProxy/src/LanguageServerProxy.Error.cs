/*
 * Forwards an exception caught during processing to _errorHandler and returns that send's task;
 * cancellations, timeouts and other exceptions all use the same Send.
 */
using FunctionalProgramming;

namespace LanguageServerProxy;

partial class LanguageServerProxy
{
    private Task OnProcessCatchErrorHandle(Exception exception)
    {
        var task = exception switch
        {
            OperationCanceledException operationCanceledException =>
                _errorHandler.Send(operationCanceledException),
            TimeoutException timeoutException =>
                _errorHandler.Send(timeoutException),
            _ => _errorHandler.Send(exception)
        };

        return task;
    }
}
