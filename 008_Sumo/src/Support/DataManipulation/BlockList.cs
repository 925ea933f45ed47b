/*
 * Stores items in a chain of 128-slot nodes so that a list can grow without copying its contents.
 * BlockList appends only at the tail node, and BlockListIterator walks the chain from Start or
 * from a saved tag position.
 */
using System;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Fixed-size block of items in a BlockList.
    /// small blocks -> better cpu cachehitting
    /// </summary>
    sealed class BlockNode<T>
    {
        const int BLOCKSIZE = 128;

        T[] _data = new T[BLOCKSIZE];
        volatile int _count;
        volatile BlockNode<T> _next;

        public int Count { get { return _count; } }

        public BlockNode<T> Next { get { return _next; } }

        public T GetData(int index) { return _data[index]; }

        /// <summary>
        /// Returns the node that now holds the item, which is a newly chained node when this one is
        /// full; callers must keep it as the new tail.
        /// </summary>
        public BlockNode<T> Add(T item)
        {
            if (_count < BLOCKSIZE)
            {
                _data[_count++] = item;
                return this;
            }
            _next = new BlockNode<T>();
            _next.Add(item);
            return _next;
        }

        /// <summary>
        /// Needs at least one item in this node, or the index is -1.
        /// </summary>
        public void ReplaceLast(T item)
        {
            _data[_count - 1] = item;
        }
    }

    sealed class BlockList<T>
    {
        BlockNode<T> _start;
        volatile BlockNode<T> _end;
        volatile int _count;
        int _tagIndex;
        BlockNode<T> _tagNode;

        public int Count { get { return _count; } }

        /// <summary>
        /// Saves and restores one position as a node and index; setting null clears it, and Clear
        /// also drops it.
        /// </summary>
        public BlockListIterator<T> TagFast
        {
            get
            {
                if (_tagNode == null)
                    return null;

                return new BlockListIterator<T>(_tagNode, _tagIndex);
            }
            set
            {
                if (value == null)
                    _tagNode = null;
                else
                {
                    _tagNode = value.Node;
                    _tagIndex = value.Index;
                }
            }
        }

        public BlockList()
        {
            Clear();
        }

        public void Add(T item)
        {
            _end = _end.Add(item);
            _count += 1;
        }

        public void ReplaceLast(T item)
        {
            _end.ReplaceLast(item);
        }

        public void Clear()
        {
            _count = 0;
            _start = _end = new BlockNode<T>();
            _tagNode = null;
        }

        public BlockListIterator<T> Start { get { return new BlockListIterator<T>(_start, 0); } }
    }

    sealed class BlockListIterator<T>
    {
        public BlockNode<T> Node { get; private set; }
        public int Index { get; private set; }

        public BlockListIterator(BlockNode<T> node, int index)
        {
            Node = node;
            Index = index;
        }

        /// <summary>
        /// Advances this same iterator in place and returns it, or returns null at the end with
        /// Index left on the last item.
        /// </summary>
        public BlockListIterator<T> Next
        {
            get
            {
                if (++Index < Node.Count)
                    return this;
                if (Node.Next == null)
                {
                    --Index;
                    return null;
                }
                // Set to -1 so the recursive call's increment lands on 0; with a full node at
                // Index 127 the walk continues at index 0 of the next node.
                Index = -1;
                Node = Node.Next;
                return Next;
            }
        }

        public T Value { get { return Node.GetData(Index); } }
    }
}
