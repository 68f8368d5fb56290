/*
 * Tests the shared helpers: circular buffer, priority queue, two-way dictionary, a queued
 * synchronization context, a background task queue, and the scan-rate clamp of a channel group.
 * Each test drives one helper through a short scripted sequence and checks the exact order or
 * values that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;
using Xunit;

namespace RentaZaDAQami.Tests
{
    public class SharedTests
    {
        [Fact]
        public void CircularBuffer_WrapsAndSearchesWithRounding()
        {
            // Capacity 4. After 0,1,2 are enqueued and two are dequeued, only 2 remains. Then
            // 3,4,5 wrap around to give 2,3,4,5, and the buffer is full.
            var buffer = new CircularBuffer<double>(4);
            buffer.EnqueueAll(new[] { 0.0, 1.0, 2.0 });
            buffer.Dequeue();
            buffer.Dequeue();
            buffer.EnqueueAll(new[] { 3.0, 4.0, 5.0 });
            Assert.Equal(new[] { 2.0, 3.0, 4.0, 5.0 }, buffer.ToArray());
            // A full buffer throws and does not overwrite the oldest item.
            Assert.Throws<InvalidOperationException>(() => buffer.Enqueue(6.0));

            Assert.Equal(1, buffer.BinarySearch(3.0));
            // A value that is not found gives the bitwise complement of its insertion index: 3.5
            // would go at 2, so the result is ~2.
            Assert.Equal(~2, buffer.BinarySearch(3.5));
            // With rounding, a miss gives a real index: true rounds up to 4.0 at index 2, and
            // false rounds down to 3.0 at index 1.
            Assert.Equal(2, buffer.BinarySearch(3.5, true));
            Assert.Equal(1, buffer.BinarySearch(3.5, false));
            // At the ends, -1.0 rounded up lands on index 0, and 9.0 rounded down lands on index
            // 3.
            Assert.Equal(0, buffer.BinarySearch(-1.0, true));
            Assert.Equal(3, buffer.BinarySearch(9.0, false));
            // 3.5 lies the same distance from 3.0 and from 4.0, and the later index, 2, is
            // returned.
            Assert.Equal(2, buffer.BinarySearchNearest(3.5));
        }

        private class Item : IPriorityProducerConsumerCollectionItem
        {
            public Item(int priority, string name) { Priority = priority; Name = name; }
            public int Priority { get; private set; }
            public string Name;
        }

        [Fact]
        public void PriorityCollection_TakesLowerLevelsFirstAndFifoWithinALevel()
        {
            var collection = new PriorityProducerConsumerCollection<Item>(2);
            // Items are taken by ascending Priority value (0, then 1, then 5), and in insertion
            // order within one value, as the expected send1, send2 order shows.
            collection.TryAdd(new Item(1, "post1"));
            collection.TryAdd(new Item(5, "high"));
            collection.TryAdd(new Item(0, "send1"));
            collection.TryAdd(new Item(0, "send2"));
            var names = new List<string>();
            Item item;
            while (collection.TryTake(out item))
                names.Add(item.Name);
            Assert.Equal(new[] { "send1", "send2", "post1", "high" }, names);
        }

        [Fact]
        public void TwoWayDictionary_LooksUpBothWaysAndRemovesBothSides()
        {
            var map = new TwoWayDictionary<string, int> { { "one", 1 }, { "two", 2 } };
            Assert.Equal(2, map["two"]);
            Assert.Equal("one", map[1]);
            // Removing by the value 1 also takes away the key "one".
            map.Remove(1);
            Assert.False(map.ContainsKey("one"));
            // "two" is already a key, so the Add fails.
            Assert.Throws<ArgumentException>(() => map.Add("two", 3));
        }

        [Fact]
        public void TwoWayDictionary_KeepsBothSidesInStepOnAFailedAddAReassignAndAWrongPair()
        {
            var map = new TwoWayDictionary<string, int> { { "one", 1 }, { "two", 2 } };
            // The value 1 is already taken. The failed Add leaves no half-added "three".
            Assert.Throws<ArgumentException>(() => map.Add("three", 1));
            Assert.False(map.ContainsKey("three"));
            // Assigning value 2 to "three" takes 2 away from "two", so each value keeps a single
            // key.
            map["three"] = 2;
            Assert.False(map.ContainsKey("two"));
            Assert.Equal("three", map[2]);
            // The pair ("one", 2) does not match, because "one" maps to 1. Nothing is removed and
            // both sides stay as they were.
            Assert.False(map.Remove(new KeyValuePair<string, int>("one", 2)));
            Assert.Equal(2, map.Count);
            Assert.Equal("one", map[1]);
            Assert.Equal("three", map[2]);
        }

        [Fact]
        public void QueueSynchronizationContext_RunsSendsBeforeWaitingPostsAndRethrowsSendErrors()
        {
            var context = new QueueSynchronizationContext();
            var order = new List<string>();
            var gate = new ManualResetEventSlim();
            // The first post blocks on the gate, so the later post and send queue up behind it.
            context.Post(_ => gate.Wait(), null);
            context.Post(_ => order.Add("post"), null);
            var sender = new Thread(() => context.Send(_ => order.Add("send"), null));
            sender.Start();
            // Gives the sender thread time to queue its Send while the gate still blocks.
            Thread.Sleep(200);
            gate.Set();
            sender.Join();
            context.Send(_ => { }, null);
            // The send was queued after the second post but ran before it.
            Assert.Equal(new[] { "send", "post" }, order);
            // An exception thrown in a Send callback comes back out of Send to its caller.
            Assert.Throws<InvalidOperationException>(() => context.Send(_ => { throw new InvalidOperationException(); }, null));
            context.Close();
            // Once the context is closed, Post throws.
            Assert.Throws<InvalidOperationException>(() => context.Post(_ => { }, null));
        }

        [Fact]
        public void BackgroundQueue_ACancelledJobDoesNotLetTheNextOneOvertake()
        {
            var queue = new BackgroundQueue();
            var gate = new ManualResetEventSlim();
            // The first job blocks on the gate. The second is queued with a token that is already
            // cancelled.
            var first = queue.QueueTask(() => gate.Wait());
            queue.QueueTask(() => { }, new CancellationToken(true));
            var last = queue.QueueTask(() => { });
            // The last job must still wait behind the blocked first one. The cancelled job does
            // not let it run early.
            Assert.False(last.Wait(200));
            Assert.False(queue.IsEmpty());
            gate.Set();
            Assert.True(last.Wait(5000));
            Assert.True(first.IsCompleted);
        }

        private class TestGroup : HalChannelGroup
        {
            public TestGroup() : base(ChannelGroupType.AnalogIn, new IHalChannel[0]) { }
            /// <summary>
            /// Exposes the protected limit setter, so the test can apply new input rate limits.
            /// </summary>
            public void Limit(double min, double max) { SetInputScanRateLimits(min, max, min, 100, min, max); }
        }

        [Fact]
        public void ChannelGroup_ClampsTheRequestedRateToNewLimits()
        {
            // 50000 is above the coming limit of 1000 and is clamped down to it. Later, 0.1 is
            // clamped up to the minimum of 1.
            var group = new TestGroup { RequestedInputScanRate = 50000 };
            var raised = 0;
            group.InputScanRateLimitsChanged += (s, e) => raised++;
            group.Limit(1, 1000);
            Assert.Equal(1000, group.RequestedInputScanRate);
            group.RequestedInputScanRate = 0.1;
            group.Limit(1, 1000);
            Assert.Equal(1, group.RequestedInputScanRate);
            // Both Limit calls pass the same (1, 1000), and the event fires each time.
            Assert.Equal(2, raised);
        }
    }
}
