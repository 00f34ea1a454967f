/*
 * Tests of QueueWrapper, whose Enqueue holds items in a buffer until its dispatcher timer moves
 * them into the queue and raises one Add event for each, while EnqueueImmediately adds at once.
 * MaxItemsLimit drops the oldest item with a Remove event, and Clear empties queue and buffer with
 * a Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Talvitra.Containers;
using Xunit;

namespace Talvitra.Tests
{
    public class QueueWrapperTests
    {
        // The queue's timer ticks on the dispatcher of the thread that made it, so each test runs
        // on a thread of its own and pumps that thread's dispatcher.
        private static void OnOwnThread(Action test)
        {
            // An exception on the worker thread is captured and rethrown after Join with its stack
            // trace, so a failed assert fails the test instead of ending the process.
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try { test(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            });
            thread.Start();
            thread.Join();
            error?.Throw();
        }

        private static void Pump(int milliseconds)
        {
            var frame = new DispatcherFrame();
            var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            // Runs a nested dispatcher loop, in which the queue's timer can tick, until the stop
            // timer clears the frame.
            Dispatcher.PushFrame(frame);
        }

        [Fact]
        public void EnqueueIsBufferedUntilTimerTick()
        {
            OnOwnThread(() =>
            {
                var events = new List<NotifyCollectionChangedEventArgs>();
                using (var queue = new QueueWrapper<int>())
                {
                    queue.CollectionChanged += (s, e) => events.Add(e);
                    queue.Enqueue(1);
                    queue.Enqueue(2);
                    Assert.Empty(events);
                    Assert.True(queue.Count == 0);

                    // 400 ms must exceed the queue's flush interval for both buffered items to
                    // arrive.
                    Pump(400);
                    Assert.Equal(2, queue.Count);
                    Assert.All(events, e => Assert.Equal(NotifyCollectionChangedAction.Add, e.Action));
                    Assert.Equal(new object[] { 1, 2 }, events.Select(e => e.NewItems[0]));

                    // Queued items come before the newer buffered ones.
                    queue.EnqueueImmediately(3);
                    queue.Enqueue(4);
                    // ToArray includes the still-buffered 4 after the queued items, although Count
                    // left buffered items out; only 3 has raised an event.
                    Assert.Equal(new[] { 1, 2, 3, 4 }, queue.ToArray());
                    Assert.Equal(3, events.Count);
                }
            });
        }

        [Fact]
        public void LimitDropsOldestAndClearResets()
        {
            OnOwnThread(() =>
            {
                var events = new List<NotifyCollectionChangedEventArgs>();
                // With room for two, adding "c" drops "a" from the front, reported as Remove at
                // index 0.
                using (var queue = new QueueWrapper<string> { MaxItemsLimit = 2 })
                {
                    queue.CollectionChanged += (s, e) => events.Add(e);
                    queue.EnqueueImmediately("a");
                    queue.EnqueueImmediately("b");
                    queue.EnqueueImmediately("c");
                    Assert.Equal(new[] { "b", "c" }, queue.ToArray());
                    var removed = events.Single(e => e.Action == NotifyCollectionChangedAction.Remove);
                    Assert.Equal("a", removed.OldItems[0]);
                    Assert.Equal(0, removed.OldStartingIndex);

                    Assert.Equal("b", queue.Dequeue());
                    queue.Enqueue("d");
                    // Clear discards the queued "c" and the buffered "d" alike.
                    queue.Clear();
                    Assert.Equal(NotifyCollectionChangedAction.Reset, events.Last().Action);
                    Assert.Empty(queue.ToArray());
                    Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
                }
            });
        }
    }
}
