/*
 * Tests the Threading.Thread base class: subclasses override run, start runs it on a new system
 * thread named after the object, and getStatus moves through CREATED, RUNNING and STOPPED. Worker
 * signals once run begins, then blocks until released, so RUNNING can be observed. Sleeper checks
 * that stop ends a run still inside a long sleep.
 */
using System.Threading;
using Xunit;
using ZenteDor.General.Core.Threading;

namespace Tests.General
{
    public class ThreadTests
    {
        class Worker : ZenteDor.General.Core.Threading.Thread
        {
            public string ranOn;
            public readonly ManualResetEvent started = new ManualResetEvent(false);
            public readonly ManualResetEvent release = new ManualResetEvent(false);
            public Worker() { }
            public Worker(string name) : base(name) { }
            public override void run()
            {
                ranOn = System.Threading.Thread.CurrentThread.Name;
                started.Set();
                // The bounded wait keeps a failed test from leaving the thread blocked for good.
                release.WaitOne(5000);
            }
        }

        class Sleeper : ZenteDor.General.Core.Threading.Thread
        {
            public volatile bool finished;
            public override void run()
            {
                sleep(60000);
                finished = true;
            }
        }

        /// <summary>
        /// Polls up to 5 s (100 × 50 ms) and never fails by itself; the assertion after each call
        /// does.
        /// </summary>
        static void WaitFor(System.Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) System.Threading.Thread.Sleep(50);
        }

        [Fact]
        public void RunsOnItsOwnNamedThreadAndReportsStatus()
        {
            var named = new Worker("lector");
            Assert.Equal(StatusThread.CREATED, named.getStatus());
            named.start();
            Assert.True(named.started.WaitOne(5000));
            Assert.Equal("lector", named.ranOn);
            Assert.Equal(StatusThread.RUNNING, named.getStatus());
            // Calling start while running throws a plain Exception.
            Assert.Equal("Thread is running", Assert.Throws<System.Exception>(() => named.start()).Message);
            named.release.Set();
            WaitFor(() => named.getStatus() == StatusThread.STOPPED);
            Assert.Equal(StatusThread.STOPPED, named.getStatus());

            var unnamed = new Worker();
            // Release is set before start, so run returns as soon as it has recorded the thread
            // name.
            unnamed.release.Set();
            unnamed.start();
            Assert.True(unnamed.started.WaitOne(5000));
            // Without a name, a generated THREAD_<number> is used for both the name field and the
            // system thread.
            Assert.Matches("^THREAD_[0-9]+$", unnamed.ranOn);
            Assert.Equal(unnamed.name, unnamed.ranOn);
        }

        [Fact]
        public void StopEndsASleepingThread()
        {
            var sleeper = new Sleeper();
            sleeper.start();
            WaitFor(() => sleeper.getStatus() == StatusThread.RUNNING);
            System.Threading.Thread.Sleep(200);
            sleeper.stop();
            // finished stays false, so stop ended run inside sleep rather than after 60 s.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(StatusThread.STOPPED, sleeper.getStatus());
            Assert.False(sleeper.finished);
        }
    }
}
