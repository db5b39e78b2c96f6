/*
 * Runs all UI tests on one STA thread with a WinForms message loop, created once by the static
 * field below. Run posts each test body to that thread through a hidden control, and awaits inside
 * the body resume there through the WinForms synchronization context. Parallel test runs are
 * switched off, so bodies run one at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraraVio.Tests
{
    /// <summary>
    /// One UI thread with a message loop for every test; forms are made, shown and clicked on it.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control Host = StartThread();

        private static Control StartThread()
        {
            Control host = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                host = new Control();
                // Creating the handle lets BeginInvoke work on this control even though it is
                // never shown.
                host.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks until the thread has set host; returning earlier would give null.
            ready.Wait();
            return host;
        }

        public static Task Run(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>();
            // The async lambda runs as fire-and-forget, so its exception is caught and passed on
            // through the task that xUnit awaits.
            Host.BeginInvoke(new Action(async () =>
            {
                try { await body(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }));
            return done.Task;
        }

        /// <summary>Waits on the UI thread, with its messages running, until the condition holds.</summary>
        public static async Task Until(Func<bool> condition)
        {
            // Up to 300 checks, 50 ms apart (about 15 s), with messages processed during each
            // delay.
            for (int i = 0; i < 300 && !condition(); i++)
                await Task.Delay(50);
            // Checks once more, so a condition still false at timeout fails the test.
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a private instance field by its exact name; a wrong name makes GetField return
        /// null and the call throw.
        /// </summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }
}
