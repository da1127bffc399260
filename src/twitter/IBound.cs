/*
 * Interfaces for values spanning begin and end offsets, and for building a U from another bound.
 */
namespace ScomberWPF.twitter
{
    public interface IBoundCore<T>
    {
        T begin_offset { get; }
        T end_offset { get; }
    }

    public interface IBound<T, U> : IBoundCore<T>
    {
        U WithBound(IBoundCore<T> b);
    }
}
