/*
 * Keeps a stack in a linked list whose top can be either end: with PopLast false the first node is
 * the top, and with it true the last node is. Push, Pop and the peeks read PopLast at each call,
 * and ToOrder lists the items from top to bottom. For example, pushing 1 then 2 with PopLast false
 * leaves the list as 2, 1 with 2 on top; setting PopLast to true then makes 1 the top without
 * moving anything.
 */
using System.Collections.Generic;
using System.Linq;

namespace Solitaire.Utilities
{
    public class DoubleDirectionStack<T>
    {
        private LinkedList<T> list;

        public DoubleDirectionStack()
        {
            this.list = new LinkedList<T>();
        }

        public DoubleDirectionStack(IEnumerable<T> items)
        {
            this.list = new LinkedList<T>(items);
        }

        public bool PopLast { get; set; }

        public int Count
        {
            get { return this.list.Count; }
        }

        public void Push(T item)
        {
            if (this.PopLast)
            {
                this.list.AddLast(item);
            }
            else
            {
                this.list.AddFirst(item);
            }
        }

        public T Pop()
        {
            // On an empty stack Peek gives default(T), but the removal after it then throws.
            T item = this.Peek();
            if (this.PopLast)
            {
                this.list.RemoveLast();
            }
            else
            {
                this.list.RemoveFirst();
            }
            return item;
        }

        public T Peek()
        {
            return this.ToOrder().FirstOrDefault();
        }

        public T PeekSecond()
        {
            return this.ToOrder().ElementAtOrDefault(1);
        }

        public T PeekThird()
        {
            return this.ToOrder().ElementAtOrDefault(2);
        }

        public LinkedList<T> GetLinkedList()
        {
            return this.list;
        }

        public IEnumerable<T> ToOrder()
        {
            return this.PopLast ? this.list.Reverse() : this.list;
        }

        public List<T> ToOrderedList()
        {
            return this.ToOrder().ToList();
        }
    }
}
