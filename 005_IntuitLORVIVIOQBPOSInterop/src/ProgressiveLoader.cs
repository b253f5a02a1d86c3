/*
 * Loads further pages as the user nears the end of a scroll view. Scroll events past 80% are
 * queued, and one background task dequeues them and calls FetchNextPage, which subclasses
 * override. When a fetch succeeds, the task publishes 1 on NewPageloaded. On the dispatcher, that
 * resets the collection and signals the wait handle. Each next fetch waits up to one second for
 * that signal, so a new page is not fetched before the UI has refreshed from the last one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Reactive.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ProgressiveLoader<T>
    {
        private readonly ConcurrentQueue<ScrollChangedEventArgs> _scrollJobsQueue = new ConcurrentQueue<ScrollChangedEventArgs>();
        private bool _processorRunning;
        public Subject<int> NewPageloaded = new Subject<int>();
        /// <summary>
        /// Starts signaled, so the first fetch does not wait; WaitOne consumes the signal because
        /// it is an auto-reset event.
        /// </summary>
        private readonly AutoResetEvent _letHistoryRefreshCompleteInUi = new AutoResetEvent(true);

        /// <summary>
        /// Initializes a new instance of the ProgressiveLoader class. 
        /// </summary>
        public ProgressiveLoader(ObservableList<T> srcCollection)
        {
            // Runs on the UI dispatcher; a Reset notification makes bound views reread the whole
            // collection before the next fetch is allowed.
            NewPageloaded.Where(i => i == 1).ObserveOnDispatcher().Subscribe(
                _ =>
                {
                    srcCollection.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _letHistoryRefreshCompleteInUi.Set();
                });
        }

        public void ScrollChanged(ScrollChangedEventArgs e)
        {
            double maxVerticalOffset = e.ExtentHeight - e.ViewportHeight;
            // Enqueues only past 80% of the scrollable range; for example, extent 1000 and
            // viewport 200 give a max of 800, and an offset of 700 gives 87.
            if (80 < (int)(e.VerticalOffset / maxVerticalOffset * 100)) 
            {
                // At most five events wait in the queue; the processor is started even when the
                // event is dropped.
                if (_scrollJobsQueue.Count < 5) //Restricting the processor waiting queue.
                {
                            _scrollJobsQueue.Enqueue(e);
                    }
                    StartScrollJobsQueueProcessor();
                }
        }

        public void Reset()
        {
            ScrollChangedEventArgs e;
            // Drops pending scroll jobs and sets the event, so the next fetch does not wait on a
            // refresh from before the reset.
            while (_scrollJobsQueue.TryDequeue(out e)) { } //empties the queue
            _letHistoryRefreshCompleteInUi.Set();
        }

        public virtual bool FetchNextPage()
        {
            return false;
        }

        private void StartScrollJobsQueueProcessor()
        {
            if (_processorRunning)
            {
                return;
            }
            // Set before the task starts, so a task that drains the queue at once clears it.
            _processorRunning = true;
            Task.Factory.StartNew(ProcessScrollJobsQueue);
        }

        private void ProcessScrollJobsQueue()
        {
            while (true)
            {
                ScrollChangedEventArgs scrollChnaged;
                // The flag goes false as soon as the queue is empty, which lets a later
                // ScrollChanged start a new task.
                _processorRunning = _scrollJobsQueue.TryDequeue(out scrollChnaged);
                if (!_processorRunning)
                {
                    return;
                }
                    // If no refresh signal arrives within one second, the task stops and leaves
                    // any queued jobs for the next ScrollChanged. After a fetch returns false
                    // nothing sets the event, so the next job times out unless Reset is called.
                    bool isLetHistoryRefreshComplete = _letHistoryRefreshCompleteInUi.WaitOne(1000);
                 if (!isLetHistoryRefreshComplete) //Time elapsed or Receive shutdown signal
                     {
                         _processorRunning = false;
                         return;
                     }
               if (FetchNextPage())
                {
                    // Published from the background task; ObserveOnDispatcher in the constructor
                    // moves the handling to the UI thread.
                    NewPageloaded.OnNext(1);
                }
            }
        }
    }
}
