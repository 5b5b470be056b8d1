using System;
using System.Threading;

namespace com.quararex.dotnet.common
{
    /// <summary>
    /// Subclasses implement run, which executes on a dedicated named thread and should watch the
    /// shutdown event to know when to stop.
    /// </summary>
    public abstract class Task
    {
        private Thread _thread;
        private AutoResetEvent _shutdownEvent;
        private String _name = "TASK";

        protected abstract void run();

        public Task() 
        {
            // AutoResetEvent stays signalled until one wait consumes it. A shutdown requested
            // before run starts waiting is therefore not lost, but only one waiter sees it.
            _shutdownEvent = new AutoResetEvent(false);
        }

        public Task(String name): this()
        {
            _name = name;
        }

        public Boolean isRunning()
        {
            Boolean running = false;
            if( _thread != null )
            {
                running = _thread.IsAlive;
            }

            return running;
        }

        protected AutoResetEvent getShutdownEvent()
        {
            return _shutdownEvent;
        }
        
        /// <summary>
        /// Each call creates a new thread and overwrites the previous reference. Join and isRunning
        /// then refer only to the latest thread.
        /// </summary>
        public void start()
        {
            ThreadStart ts = new ThreadStart(run);
            _thread = new Thread(ts);
            _thread.Name = _name;
            _thread.Start();
        }

        public void shutdown()
        {
            _shutdownEvent.Set();
        }

        //
        // Allows calling thread to wait for this (the calling) thread to join.  Generally this is used
        // for console side waiting.
        //
        public void Join()
        {
            // Before start is called, Join returns immediately and the timed overloads return
            // false.
            if( _thread != null )
            {
                _thread.Join();
            }
        }

        ///
        /// Allows a thread to wait for this (the calling) thread to join
        /// for the specified number of milliseconds.  This method is generally used in testing cases or console
        /// side waiting.
        /// 
        /// Wait on thread to exit for the number of milliseconds as an integer.
        public Boolean Join(int millisecondsTimeout)
        {
            Boolean joined = false;
            if( _thread != null )
            {
                joined = _thread.Join(millisecondsTimeout);
            }
            return joined;
        }

        ///
        /// Allows a thread to wait for this (the calling) thread to join
        /// for the specified number of milliseconds.  This method is generally used in testing cases or console
        /// side waiting.
        /// 
        /// Wait on thread to exit for the number of milliseconds as an integer.
        public Boolean Join(TimeSpan timeout)
        {
            Boolean joined = false;
            if( _thread != null )
            {
                joined = _thread.Join(timeout);
            }
            return joined;
        }
    }
}
