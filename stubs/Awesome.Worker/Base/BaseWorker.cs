// Stand-in for Awesome.Worker: BaseWorker, a named worker that calls Elapsed every interval on a timer.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    /// <summary>
    /// Base worker: once started, calls <see cref="Elapsed"/> every interval, one run at a time
    /// </summary>
    public abstract class BaseWorker : IWorker
    {
        private readonly object _lock = new object();
        private readonly string _name;
        private readonly TimeSpan _interval;
        private Timer _timer;
        private bool _disposed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Worker name, written in the log</param>
        /// <param name="interval">Time between the end of one run and the start of the next</param>
        /// <param name="autoStart">Start the timer here; false when the derived class calls <see cref="Start"/> itself</param>
        /// <param name="logger">Logger</param>
        protected BaseWorker(string name, TimeSpan interval, bool autoStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;

            if (autoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Starts the timer: the first run comes after one interval
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_disposed || _timer != null)
                {
                    return;
                }

                _timer = new Timer(OnTimer, null, _interval, Timeout.InfiniteTimeSpan);
            }

            Logger.Information("[{WorkerName}] started, interval {Interval}", _name, _interval);
        }

        /// <summary>
        /// The job run every interval
        /// </summary>
        public abstract void Elapsed();

        private void OnTimer(object state)
        {
            try
            {
                Elapsed();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{WorkerName}] {Message}", _name, ex.Message);
            }

            lock (_lock)
            {
                _timer?.Change(_interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _timer?.Dispose();
                _timer = null;
            }

            Logger.Information("[{WorkerName}] stopped", _name);
            GC.SuppressFinalize(this);
        }
    }
}
