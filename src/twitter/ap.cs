using System;

namespace ScomberWPF.twitter
{
    /// <summary>
    /// An immutable pair of two values, read as Item1 and Item2 like Tuple's.
    /// </summary>
    public class ap<T, U> : Tuple<T, U>
    {
        public ap(T item1, U item2) : base(item1, item2) { }
    }
}
