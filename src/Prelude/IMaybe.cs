/*
 * An interface for an optional value: HasValue says whether Value holds a meaningful result.
 */
using System;

namespace ScomberWPF.Prelude
{
    public interface IMaybe<T>
    {
        Boolean HasValue { get; }
        T Value { get; }
    }
}
