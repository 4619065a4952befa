// Stand-ins for Sharpnado.Tasks (TaskMonitor) and ModernHttpClient (NativeMessageHandler).
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sharpnado.Tasks
{
    /// <summary>Watches a task that nobody awaits and calls back when it ends; a fault is written to the log.</summary>
    public class TaskMonitor
    {
        TaskMonitor(Task task) => Task = task;

        public Task Task { get; }

        public static TaskMonitor Create(Task task, Action<TaskMonitor> whenCompleted = null, Action<TaskMonitor, Exception> whenFaulted = null, Action<TaskMonitor> whenSuccessfullyCompleted = null)
        {
            var monitor = new TaskMonitor(task);
            monitor.Watch(whenCompleted, whenFaulted, whenSuccessfullyCompleted);
            return monitor;
        }

        async void Watch(Action<TaskMonitor> whenCompleted, Action<TaskMonitor, Exception> whenFaulted, Action<TaskMonitor> whenSuccessfullyCompleted)
        {
            try
            {
                await Task;
                whenSuccessfullyCompleted?.Invoke(this);
            }
            catch (Exception e)
            {
                Trace.WriteLine("task fault: " + e);
                whenFaulted?.Invoke(this, e);
            }
            whenCompleted?.Invoke(this);
        }
    }
}

namespace ModernHttpClient
{
    /// <summary>The phone's HTTP stack; it tells the phone while a request is under way.</summary>
    public class NativeMessageHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            StandIn.Phone.RequestStarted();
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                StandIn.Phone.RequestEnded();
            }
        }
    }
}
