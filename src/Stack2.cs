using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>Represents a last-in, first-out collection of objects.</summary>
internal sealed class Stack2<T0> : IEnumerable<T0>, IEnumerable, ICollection
{
    /// <summary>Enumerates the elements of a <see cref="Stack2{T0}" />.</summary>
    public struct Enumerator2 : IEnumerator<T0>, IDisposable, IEnumerator
    {
        /// <summary>
        /// The enumerator keeps a reference to the live stack rather than a copy, so it reads items
        /// directly and relies on the version check to notice changes.
        /// </summary>
        private Stack2<T0> stack;
        private int index;
        private int version;
        private T0 current;

        internal Enumerator2(Stack2<T0> stack)
        {
            this.stack = stack;
            this.version = this.stack.version;
            // Index -2 means enumeration has not started, and -1 means it has finished or was
            // disposed. Any value of zero or more is the slot currently being read.
            this.index = -2;
            this.current = default(T0);
        }

        /// <summary>Ends the enumeration.</summary>
        public void Dispose()
        {
            this.index = -1;
        }

        /// <summary>Advances the enumerator to the next element of the stack.</summary>
        /// <returns>true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.</returns>
        /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created.</exception>
        public bool MoveNext()
        {
            // The stack's version changes on every Push, Pop, Clear and TrimExcess. Any of these
            // after the enumerator was created makes the next MoveNext throw.
            if (this.version != this.stack.version)
            {
                throw new InvalidOperationException(StringTable.epw(2071036958));
            }
            if (this.index == -2)
            {
                // Enumeration starts at the top of the stack, which is the highest used slot, and
                // walks down toward index 0. For example, with 3 items the slots are read in the
                // order 2, 1, 0.
                this.index = this.stack.count - 1;
                bool hasItem = this.index >= 0;
                if (hasItem)
                {
                    this.current = this.stack.items[this.index];
                }

                return hasItem;
            }
            if (this.index == -1)
            {
                return false;
            }
            // Once the index drops below zero it stays at -1. Later calls then return false
            // through the check above.
            bool hasMore = --this.index >= 0;
            if (hasMore)
            {
                this.current = this.stack.items[this.index];
                return hasMore;
            }
            // The current value is cleared at the end so the enumerator does not keep the last
            // element alive.
            this.current = default(T0);
            return hasMore;
        }

        /// <summary>Gets the element at the current position of the enumerator.</summary>
        /// <returns>The element in the stack at the current position of the enumerator.</returns>
        public T0 Current
        {
            get
            {
                if (this.index == -2)
                {
                    throw new InvalidOperationException();
                }
                if (this.index == -1)
                {
                    throw new InvalidOperationException();
                }
                return this.current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                if (this.index == -2)
                {
                    throw new InvalidOperationException();
                }

                if (this.index == -1)
                {
                    throw new InvalidOperationException();
                }
                return this.current;
            }
        }

        void IEnumerator.Reset()
        {
            // Reset is refused once the stack has changed, which matches MoveNext. Otherwise it
            // returns to the not-started state.
            if (this.version != this.stack.version)
            {
                throw new InvalidOperationException();
            }
            this.index = -2;
            this.current = default(T0);
        }
    }


    /// <summary>
    /// Items are stored bottom-first, so items[count - 1] is the top. Slots at count and above are
    /// kept at default values.
    /// </summary>
    private T0[] items;
    private int count;
    private int version;
    private object syncRoot;

    /// <summary>Initializes a new instance of the <see cref="Stack2{T0}" /> class that is empty.</summary>
    public Stack2()
    {
        // An empty stack shares the empty array, and the first Push grows it to 4.
        this.items = EmptyArray<T0>.Empty;
        this.count = 0;
        this.version = 0;
    }

    /// <summary>Initializes a new instance of the <see cref="Stack2{T0}" /> class that is empty and has the specified initial capacity.</summary>
    /// <param name="capacity">The initial number of elements the stack can hold.</param>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    ///   <paramref name="capacity" /> is less than zero.</exception>
    public Stack2(int capacity)
    {
        if (capacity < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        this.items = new T0[capacity];
        this.count = 0;
        this.version = 0;
    }

    /// <summary>Initializes a new instance of the <see cref="Stack2{T0}" /> class that contains elements copied from the specified collection.</summary>
    /// <param name="collection">The collection whose elements are copied to the new stack.</param>
    /// <exception cref="T:System.ArgumentNullException">collection is null.</exception>
    public Stack2(IEnumerable<T0> collection)
    {
        if (collection == null)
        {
            throw new ArgumentNullException();
        }

        // An ICollection source is copied in one block, which keeps its order: the collection's
        // last element becomes the top. Other enumerables are pushed one by one, which gives the
        // same result.
        ICollection<T0> source = collection as ICollection<T0>;
        if (source != null)
        {
            int size = source.Count;
            this.items = new T0[size];
            source.CopyTo(this.items, 0);
            this.count = size;
            return;
        }
        this.count = 0;
        this.items = new T0[4];
        foreach (T0 item in collection)
        {
            this.Push(item);
        }
    }

    /// <summary>Gets the number of elements contained in the stack.</summary>
    public int Count
    {
        get
        {
            return this.count;
        }
    }

    bool ICollection.IsSynchronized
    {
        get
        {
            return false;
        }
    }

    object ICollection.SyncRoot
    {
        get
        {
            if (this.syncRoot == null)
            {
                // Only the first caller's object is installed. If two threads race here, both
                // still get the same sync root.
                Interlocked.CompareExchange(ref this.syncRoot, new object(), null);
            }
            return this.syncRoot;
        }
    }

    /// <summary>Removes all objects from the stack.</summary>
    public void Clear()
    {
        // Only the used slots are cleared, which drops references so they can be collected. The
        // capacity is kept.
        Array.Clear(this.items, 0, this.count);
        this.count = 0;
        this.version++;
    }

    /// <summary>Determines whether an element is in the stack.</summary>
    /// <returns>true if item is found in the stack; otherwise, false.</returns>
    /// <param name="item">The object to locate. The value can be null for reference types.</param>
    public bool Contains(T0 item)
    {
        int position = this.count;
        EqualityComparer<T0> comparer = EqualityComparer<T0>.Default;
        while (position-- > 0)
        {
            // Null is handled separately so the comparer is never called with a null element.
            if (item == null)
            {
                if (this.items[position] == null)
                {
                    return true;
                }
                continue;
            }
            else if (this.items[position] != null && comparer.Equals(this.items[position], item))
            {
                return true;
            }

        }
        return false;
    }

    /// <summary>Copies the stack to an existing one-dimensional array, starting at the specified array index, top element first.</summary>
    /// <param name="array">The destination array.</param>
    /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="array" /> is null.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException">
    ///   <paramref name="arrayIndex" /> is less than zero or greater than the length of <paramref name="array" />.</exception>
    /// <exception cref="T:System.ArgumentException">The destination array is too small.</exception>
    public void CopyTo(T0[] array, int arrayIndex)
    {
        if (array == null)
        {
            throw new ArgumentNullException(StringTable.epw(2071036982));
        }
        if (arrayIndex < 0 || arrayIndex > array.Length)
        {
            throw new ArgumentOutOfRangeException(StringTable.epw(2071036985), StringTable.epw(2071036972));
        }
        // The range check allows arrayIndex to equal array.Length, but only when the stack is
        // empty.
        if (array.Length - arrayIndex < this.count)
        {
            throw new ArgumentException(StringTable.epw(2071037054));
        }
        Array.Copy(this.items, 0, array, arrayIndex, this.count);
        // The items are copied bottom-first and then reversed in place. This gives top-first
        // order, the same order as enumeration and ToArray.
        Array.Reverse(array, arrayIndex, this.count);
    }

    /// <summary>
    /// A non-generic array of an incompatible element type makes Array.Copy throw
    /// ArrayTypeMismatchException. That is reported to callers as an ArgumentException.
    /// </summary>
    void ICollection.CopyTo(Array array, int arrayIndex)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }
        if (array.Rank != 1)
        {
            throw new ArgumentException();
        }
        if (array.GetLowerBound(0) != 0)
        {
            throw new ArgumentException();
        }
        if (arrayIndex < 0 || arrayIndex > array.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (array.Length - arrayIndex < this.count)
        {
            throw new ArgumentException();
        }
        try
        {
            Array.Copy(this.items, 0, array, arrayIndex, this.count);
            Array.Reverse(array, arrayIndex, this.count);
        }
        catch (ArrayTypeMismatchException)
        {
            throw new ArgumentException();
        }
    }

    /// <summary>Returns an enumerator for the stack.</summary>
    public Stack2<T0>.Enumerator2 GetStackEnumerator()
    {
        return new Stack2<T0>.Enumerator2(this);
    }

    IEnumerator<T0> IEnumerable<T0>.GetEnumerator()
    {
        return new Stack2<T0>.Enumerator2(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new Stack2<T0>.Enumerator2(this);
    }

    /// <summary>Sets the capacity to the actual number of elements, if that number is less than 90 percent of the current capacity.</summary>
    public void TrimExcess()
    {
        // The array is trimmed only when at least 10% of its capacity is unused. For example, with
        // a capacity of 10 the threshold is 9, so 8 items trim the array to 8 but 9 items leave it
        // alone.
        int threshold = (int)((double)this.items.Length * 0.9);
        if (this.count < threshold)
        {
            T0[] trimmed = new T0[this.count];
            Array.Copy(this.items, 0, trimmed, 0, this.count);
            this.items = trimmed;
            // The version changes even though the contents are the same, so any open enumerator
            // becomes invalid.
            this.version++;
        }
    }

    /// <summary>Returns the object at the top of the stack without removing it.</summary>
    /// <returns>The object at the top of the stack.</returns>
    /// <exception cref="T:System.InvalidOperationException">The stack is empty.</exception>
    public T0 Peek()
    {
        if (this.count == 0)
        {
            throw new InvalidOperationException();
        }
        return this.items[this.count - 1];
    }

    /// <summary>Removes and returns the object at the top of the stack.</summary>
    /// <returns>The object removed from the top of the stack.</returns>
    /// <exception cref="T:System.InvalidOperationException">The stack is empty.</exception>
    public T0 Pop()
    {
        if (this.count == 0)
        {
            throw new InvalidOperationException();
        }

        this.version++;
        T0 item = this.items[--this.count];
        // The vacated slot is cleared so the popped object is not kept alive by the array.
        this.items[this.count] = default(T0);
        return item;
    }

    /// <summary>Inserts an object at the top of the stack.</summary>
    /// <param name="item">The object to push.</param>
    public void Push(T0 item)
    {
        if (this.count == this.items.Length)
        {
            // Capacity doubles when full, or starts at 4 from zero, so Push takes amortized
            // constant time.
            T0[] grown = new T0[this.items.Length == 0 ? 4 : 2 * this.items.Length];
            Array.Copy(this.items, 0, grown, 0, this.count);
            this.items = grown;
        }

        this.items[this.count++] = item;
        this.version++;
    }

    /// <summary>Copies the stack to a new array, top element first.</summary>
    /// <returns>A new array containing copies of the elements of the stack.</returns>
    public T0[] ToArray()
    {
        T0[] result = new T0[this.count];

        for (int i = 0; i < this.count; i++)
        {
            result[i] = this.items[this.count - i - 1];
        }
        return result;
    }
}
