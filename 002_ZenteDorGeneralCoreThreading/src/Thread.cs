/*
 * Runs a subclass's run() on its own System.Threading.Thread and tracks a status that moves from
 * CREATED to RUNNING, then STOPPED. start() creates and names the underlying thread, which runs
 * execute(); execute() sets RUNNING, calls run(), then stop(). A static counter, raised by both
 * constructors, supplies default names.
 */
using System;

namespace ZenteDor.General.Core.Threading
{
    public enum StatusThread
    {
        CREATED = 0,
        RUNNING = 1,
        STOPPED = 2,
        FINISHED = 3
    }
    public abstract class Thread
    {
        public string name;
        StatusThread status;
        System.Threading.Thread __thread;
        /// <summary>
        /// Shared by all instances and raised by both constructors, so a named instance followed by
        /// an unnamed one gives the name THREAD_2.
        /// </summary>
        private static long instanceCounter = 0;

        public abstract void run();
        public Thread(string name)
        {
            instanceCounter++;
            status = StatusThread.CREATED;


            this.name = name;
        }
        public Thread()
        {
            instanceCounter++;
            status = StatusThread.CREATED;
            this.name = "THREAD_" + instanceCounter;
        }
        private void execute()
        {
            if (status == StatusThread.RUNNING) throw new Exception("Thread is running");
            status = StatusThread.RUNNING;
            run();
            // Reached only if run() returns without throwing; stop() then aborts the worker thread
            // it is running on.
            stop();

        }
        public void start()
        {
            // Checked here, on the caller's thread, so the running worker keeps its handle.
            if (status == StatusThread.RUNNING) throw new Exception("Thread is running");
            __thread = new System.Threading.Thread(execute);
            __thread.Name = name;
            __thread.Start();
        }
        public StatusThread getStatus()
        {
            return status;
        }

        public void Abort()
        {

            __thread.Abort();
        }
        public void stop()
        {
            this.status = StatusThread.STOPPED;
            __thread.Abort();


        }
        public void sleep(int miliseconds)
        {
            System.Threading.Thread.Sleep(miliseconds);
        }
        ~Thread()
        {
            // Set only when the garbage collector finalizes the object.
            status = StatusThread.FINISHED;

        }
    }
}
