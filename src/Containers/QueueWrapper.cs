using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Talvitra.Containers
{
    // Implements a wrapper around a queue that can be used to queue screen updates, for example.
    // This queue is optimized to contain large amounts of data, and to be bound to a user control's item source.
    // Any new element added between screen updates is buffered inside
    // a temporary queue, avoiding performance penalties from excessive updates.
    //
    // A DispatcherTimer moves the buffered elements into the queue periodically, raising the CollectionChanged event.
    // Based on the CollectionChanged event, it is possible to update the GUI based on this class accumulated changes.
    //
    // This wrapper class contains no delegate to the base class. Since the base class of this object is Queue<T>, where
    // some operations are made unavailable from external classes, this class implements the Enqueue() and Dequeue() methods, which
    // act over the class queued elements.
    //
    // This wrapper is NOT threadsafe to consume and enumerate (use the ToArray() method); it must be used under by the
    // same thread that calls its Enqueue() and Dequeue() methods. It will work, however, if contention is rare.
    public class QueueWrapper<T> : Queue<T>, INotifyCollectionChanged, IDisposable
    {
        /// <summary>
        /// Items from Enqueue() wait here until the timer tick moves them into the base queue.
        /// </summary>
        private readonly Queue<T> _newElementsBuffer = new Queue<T>();
        private readonly object _locker = new object();
        private readonly DispatcherTimer _updateTimer;
        /// <summary>
        /// Tick period. It is also the unit for the hold-back rule in the tick handler.
        /// </summary>
        private const int UpdateTimerIntervalMs = 100;
        /// <summary>
        /// A limit of 0 disables trimming.
        /// </summary>
        public const uint DefaultMaxItemsCount = 15000;
        private int _updateRetrys;

        //-----------------------------------------------------------
        public uint MaxItemsLimit { get; set; }

        public QueueWrapper()
        {
            MaxItemsLimit = DefaultMaxItemsCount;
            // DispatcherTimer ticks on the creating thread's dispatcher. The instance must be
            // created on the UI thread that observes CollectionChanged.
            _updateTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, UpdateTimerIntervalMs) };
            _updateTimer.Tick += _updateTimer_Tick;
            _updateTimer.IsEnabled = true;
        }

        private void _updateTimer_Tick(object sender, EventArgs e)
        {
            lock (_locker)
            {
                _updateRetrys++;
                // A flush is held back for one tick at most. On the first tick the wait is 100 ms,
                // which is below the 200 ms maximum, so a buffer of more than 300 items is held.
                // On the second tick the wait reaches 200 ms and everything is flushed.
                const int maxWaitMilliseconds = UpdateTimerIntervalMs * 2;
                var currentWaitMiliseconds = UpdateTimerIntervalMs * _updateRetrys;
                if (currentWaitMiliseconds < maxWaitMilliseconds &&
                        _newElementsBuffer.Count > currentWaitMiliseconds * 3)
                {
                    // hold update
                    return;
                }

                _updateRetrys = 0;                

                // Add newer elements on the queue                
                while (_newElementsBuffer.Count > 0)
                {
                    var newElement = _newElementsBuffer.Dequeue();
                    // Each moved item raises its own Add notification. Trimming also happens per
                    // item inside EnqueueImmediately().
                    EnqueueImmediately(newElement);
                }
                
                // Dequeue any elements over the queue / buffer limit
                if (MaxItemsLimit != 0)
                {
                    // The limit is checked again after the flush, although EnqueueImmediately()
                    // has already kept Count at or below it.
                    while (this.Count > MaxItemsLimit)
                    {
                        Dequeue();
                    }
                }
            }
        }

        //-----------------------------------------------------------
        public virtual new void Enqueue(T obj)
        {
            lock (_locker)
            {
                // Raises no notification. The item becomes visible in the queue only at the next
                // timer tick.
                _newElementsBuffer.Enqueue(obj);
            }
        }

        //-----------------------------------------------------------
        public virtual new T Dequeue()
        {
            lock (_locker)
            {
                // Throws InvalidOperationException when the base queue is empty. Buffered items
                // are not considered.
                var result = base.Dequeue();
                // The Remove notification gives index 0, because the oldest item is always removed
                // from the front.
                NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, result, 0));
                return result;
            }
        }

        //-----------------------------------------------------------
        public new void Clear()
        {
            lock (_locker)
            {
                _newElementsBuffer.Clear();
                base.Clear();
                // A single Reset notification replaces per-item Remove events.
                NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        //-----------------------------------------------------------
        // Adds immediately (no buffering) an element to the queue, updates the screen and validates
        // the queue and buffer length for a predefined limit
        public virtual void EnqueueImmediately(T obj)
        {
            lock (_locker)
            {
                base.Enqueue(obj);

                NotifyCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, obj));

                // Dequeue any elements over the queue / buffer limit
                if (MaxItemsLimit != 0)
                {
                    // The oldest items are dropped first. Each one raises its own Remove
                    // notification.
                    while (this.Count > MaxItemsLimit)
                    {
                        Dequeue();
                    }
                }
            }
        }

        //-----------------------------------------------------------
        // Method works like Clear(), except that NO NOTIFICATION IS MADE to the linked UI control.
        // Useful when elements will be added immediately after this method call (elements will be updated anyway)
        public void FastClear()
        {
            lock (_locker)
            {
                _newElementsBuffer.Clear();
                base.Clear();
            }
        }

        //-----------------------------------------------------------
        // Return an array of elements conpossed by "combining" the buffered and the queued elements.
        public new T[] ToArray()
        {
            // Queued items come first, followed by the newer buffered items, so the result is in
            // arrival order.
            lock (_locker)
            {
                var arrBuffer = _newElementsBuffer.ToArray();
                var arrBase = base.ToArray();
                var result = new T[arrBuffer.Length + arrBase.Length];
                arrBase.CopyTo(result, 0);
                arrBuffer.CopyTo(result, arrBase.Length);
                return result;
            }
        }

        //-----------------------------------------------------------
        // Enumerator is not allowed for this class. Queue could be updated from the internal update timer.
        [Obsolete("Enumerator is not allowed for this class. Queue could be updated from internal thread. Please, use ToArray() instead.", true)]
        public new IEnumerator<T> GetEnumerator()
        {
            return null;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Take a copy to prevent the event from becoming null after the check but before the event is raised.
            var copy = CollectionChanged;
            if (copy != null)
                copy(sender, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The IsEnabled check makes a second Dispose call do nothing. Items are cleared
            // without notification.
            if (_updateTimer.IsEnabled)
            {
                _updateTimer.IsEnabled = false;
                FastClear();
            }
        }

        ~QueueWrapper()
        {
            // Runs on the finalizer thread, away from the timer's dispatcher.
            Dispose(false);
        }
    }
}
