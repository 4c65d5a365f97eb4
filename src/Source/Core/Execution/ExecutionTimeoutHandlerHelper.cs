/*
 * Runs a method on a new task with a token that cancels after the timeout, and blocks the caller
 * until the task ends or the timeout expires.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Execution
{
    public static class ExecutionTimeoutHandlerHelper
    {
        public static void Execute(IInfluxTaskExecutionContext context, TimeSpan executionTimeout, Action<IInfluxTaskExecutionContext, CancellationToken> method)
        {
            CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource();
            timeoutCancellationTokenSource.CancelAfter(executionTimeout);
            // On timeout, Wait throws OperationCanceledException, but the started task keeps
            // running unless the method observes the token.
            Task.Factory.StartNew(() => method(context, timeoutCancellationTokenSource.Token)).Wait(timeoutCancellationTokenSource.Token);
        }
    }
}
