/*
 * Checks that PriorityQueue hands items back smallest first, duplicates included, and how an empty
 * queue answers.
 */
using System;
using Xunit;

namespace LandaRia.Tests
{
    public class PriorityQueueTests
    {
        [Fact]
        public void ItemsComeOutSmallestFirst()
        {
            PriorityQueue<int> aQueue = new PriorityQueue<int>(new[] { 5, 1, 4, 2, 3, 1 });
            Assert.True(aQueue.IsConsistent());
            Assert.Equal(6, aQueue.Count());
            // Peek does not remove the item, so all six still come out.
            Assert.Equal(1, aQueue.Peek());
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5 }, new[] { aQueue.Dequeue(), aQueue.Dequeue(), aQueue.Dequeue(), aQueue.Dequeue(), aQueue.Dequeue(), aQueue.Dequeue() });
        }

        [Fact]
        public void EmptyQueueDequeuesDefaultAndPeekThrows()
        {
            PriorityQueue<int> aQueue = new PriorityQueue<int>();
            aQueue.Enqueue(3);
            aQueue.Clear();
            // On an empty queue Dequeue returns the type's default, 0 here, while Peek throws.
            Assert.Equal(0, aQueue.Dequeue());
            Assert.Throws<ArgumentOutOfRangeException>(() => aQueue.Peek());
        }
    }
}
