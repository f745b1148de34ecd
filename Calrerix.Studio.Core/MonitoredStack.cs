using System;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// Represents a simple last-in-first-out (LIFO) collection object with CurrentIndex property.
    /// </summary>
    public class MonitoredStack<T>
    {
        /// <summary>
        /// Constructs this collection.
        /// </summary>
        public MonitoredStack()
        {
            _stack = new T[0];
        }

        /// <summary>
        /// Constructs this collection with the specified initial capacity.
        /// </summary>
        public MonitoredStack(int capacity)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException("capacity");

            _stack = new T[capacity];
        }

        /// <summary>
        /// Gets or sets the index of the element with focus.
        /// </summary>
        public int CurrentIndex
        {
            get { return _current; }
            set
            {
                if (value < 0 || value >= _count)
                    throw new ArgumentOutOfRangeException("value");
                _current = value;
            }
        }

        /// <summary>
        /// Gets the current item that is returned by peek.
        /// </summary>
        /// <returns>Item.</returns>
        public T CurrentItem
        {
            get
            {
                if (_count > 0 && _current >= 0)
                    return _stack[_current];

                return default(T);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Gets the number of elements that the collection can contain.
        /// </summary>
        public int Size
        {
            get { return _stack.Length; }
        }

        /// <summary>
        /// Returns the object at the top of the collection without removing it.
        /// </summary>
        public T Peek()
        {
            if (_count == 0)
                throw new InvalidOperationException(Properties.Resources.ErrStackEmpty);
            if (_current < 0)
                return default(T);
            return _stack[_current];
        }

        /// <summary>
        /// Returns the object next to the object at the top of the collection without removing it.
        /// </summary>
        public T PeekNext()
        {
            if (_count == 0)
                throw new InvalidOperationException(Properties.Resources.ErrStackEmpty);

            if (_current + 1 < _count)
                return _stack[_current + 1];

            return default(T);
        }

        /// <summary>
        /// Removes and returns the object at the top of the collection.
        /// </summary>
        public T Pop()
        {
            if (_count == 0)
                throw new InvalidOperationException(Properties.Resources.ErrStackEmpty);
            if (_current < 0)
                return default(T);
            return _stack[_current--];
        }

        /// <summary>
        /// Removes and returns the object next to the object at the top of the collection.
        /// </summary>
        public T PopNext()
        {
            if (_count == 0)
                throw new InvalidOperationException(Properties.Resources.ErrStackEmpty);

            if (_current + 1 < _count)
                return _stack[++_current];

            return default(T);
        }

        /// <summary>
        /// Inserts an object at the top of the collection.
        /// </summary>
        /// <param name="item">The Object to push onto the collection.</param>
        public void Push(T item)
        {
            if (_current + 1 == _stack.Length)
            {
                var count = ++_count;
                var newStack = new T[count];
                _stack.CopyTo(newStack, 0);
                _stack = newStack;
            }
            else
            {
                for (var i = _current + 2; i < _count; ++i)
                    _stack[i] = default(T);
                _count = _current + 2;
            }
            _stack[++_current] = item;
        }

        /// <summary>
        /// Stack object.
        /// </summary>
        private T[] _stack;

        /// <summary>
        /// Stack size.
        /// </summary>
        private int _count;

        /// <summary>
        /// Index in the stack of current item.
        /// </summary>
        private int _current = -1;
    }
}
