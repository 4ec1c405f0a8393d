// Stand-in for Awesome.Worker: the worker contract that BaseWorker implements.
using System;

namespace Awesome.Worker
{
    /// <summary>
    /// Worker whose job runs every interval once started
    /// </summary>
    public interface IWorker : IDisposable
    {
        /// <summary>
        /// Starts the timer
        /// </summary>
        void Start();

        /// <summary>
        /// The job run every interval
        /// </summary>
        void Elapsed();
    }
}
