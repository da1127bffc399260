/*
 * Extension helpers over lists and sequences, a single-instance Unit type, parsers that return
 * null instead of throwing, and an optional-value type. The optional value comes in two forms:
 * Maybe, which wraps a Nothing or a Something, and MaybeM's bind overloads, which chain calls over
 * plain nullables and references. A null at any step ends the chain, and no further function is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScomberWPF.prelude;
using ScomberWPF.twitter;

namespace ScomberWPF.Prelude
{
	static class Collection
	{
		/// <summary>
		/// Removes only the first matching item and returns it, or returns null when nothing
		/// matches; later matches stay in the list.
		/// </summary>
		public static T remove_if<T>(this IList<T> xs, Predicate<T> p) where T : class
		{
			for (int i = 0; i < xs.Count(); ++i)
			{
				var item = xs[i];
				if (p(item))
				{
					xs.RemoveAt(i);
					return item;
				}
			}

			return null;
		}

		public static T find_if<T>(this IEnumerable<T> xs, Predicate<T> p) where T : class
		{
			foreach (var x in xs)
			{
				if (p(x))
					return x;
			}
			
			return null;
		}

		/// <summary>
		/// Works on untyped sequences: elements that are not a T are skipped rather than passed to
		/// the predicate.
		/// </summary>
		public static T find_if<T>(this System.Collections.IEnumerable xs, Predicate<T> p) where T : class 
		{
			foreach (var x_ in xs)
			{
				var x = x_ as T;
				if (x != null && p(x))
					return x;
			}
			
			return null;
		}


		//IEnuAble<IEnuAble<T>>を生成
		public static IEnumerable<IEnumerable<T>> Chop<T>(this IEnumerable<T> xs, int n)
		{
			// Being an iterator, the check on n runs only when enumeration starts. Each chunk is a
			// lazy Take over what remains, e.g. 5 items with n=2 give chunks of 2, 2 and 1. The
			// chained Skip is walked again on every Count.
			if (0 >= n)
				throw new ArgumentOutOfRangeException("n");

			while (0 < xs.Count())
			{
				yield return xs.Take(n);
				xs = xs.Skip(n);
			}
		}

		public static IEnumerable<T> Uniq<T>(this IEnumerable<T> xs) where T : class
		{
			// Keeps the first item and recursively drops later items identical to it by reference,
			// since T is a class. For example, [a, b, a, c] gives a, then Uniq([b, c]) gives b, c.
			if (xs.Any())
				return xs.Take(1).Concat(Uniq(xs.Skip(1).Where(x => x != xs.First())));
			else
				return Enumerable.Empty<T>(); 
		}

		/// <summary>
		/// Runs f on every item eagerly and returns Unit.u, so the loop can be used where an
		/// expression is needed.
		/// </summary>
		public static Unit app<T>(this IEnumerable<T> xs, Action<T> f)
		{
			foreach (var item in xs)
				f(item);
			return Unit.u;
		}
	}

	/// <summary>
	/// 内部構造を持たないタイプ
	/// </summary>
	public sealed class Unit
	{
		/// <summary>
		/// The private constructor keeps u as the only instance.
		/// </summary>
		Unit() { }

		public static readonly Unit u = new Unit();
	}

	public class Parse
	{
		/// <summary>
		/// Each parser returns null where TryParse fails, e.g. for "abc", or for "70000" in
		/// uint16_parse because it is out of range.
		/// </summary>
		static public Int64? int64_parse(string s)
		{
			Int64 result;
			return (Int64.TryParse(s, out result)) ? result : (Int64?)null;
		}

		static public int? int_parse(string s)
		{
			int result;
			return (int.TryParse(s, out result)) ? result : (int?)null;
		}

		static public UInt16? uint16_parse(string s)
		{
			UInt16 result;
			return (UInt16.TryParse(s, out result)) ? result : (UInt16?)null;
		}

		static public bool? bool_parse(string s)
		{
			bool result;
			return (bool.TryParse(s, out result)) ? result : (bool?)null;
		}
	}
}

namespace ScomberWPF.Prelude
{
	static class MaybeM
	{
		//return
		//value -> Maybe value
		public static Maybe<T> ret<T>(T value)
		{
			// Goes through Just, so a null value throws ArgumentNullException from Something
			// instead of producing Nothing.
			return Maybe<T>.Just(value);
		}

		// bind
		public static Nullable<U> bind<T, U>(this Nullable<T> m, Func<T, Nullable<U>> f)
			where T : struct
			where U : struct
		{
			// The four overloads are picked by whether T and U are structs or classes; a null
			// input returns null without calling f.
			return m == null ? null : f(m.GetValueOrDefault());
		}

		public static U bind<T, U>(this Nullable<T> m, Func<T, U> f)
			where T : struct
			where U : class
		{
			return m == null ? null : f(m.GetValueOrDefault());
		}
	
		public static Nullable<U> bind<T, U>(this T m, Func<T, Nullable<U>> f)
			where T : class
			where U : struct
		{
			return m == null ? null : f(m);
		}

		public static U bind<T, U>(this T m, Func<T, U> f)
			where T : class
			where U : class
		{
			return m == null ? null : f(m);
		}
	}

	public class Maybe<T> : IMaybe<T>
	{
		#region Constructor

		private readonly IMaybe<T> _maybeValue;

		public Maybe(T value)
		{
			// Unlike Just, a null here quietly becomes Nothing.
			if (ReferenceEquals(value, null))
				_maybeValue = new Nothing<T>();
			else
				_maybeValue = new Something<T>(value);
		}

		public Maybe(IMaybe<T> maybeValue)
		{
			_maybeValue = maybeValue;
		}
		#endregion

		#region IMaybe Members

		public bool HasValue
		{
			get { return _maybeValue.HasValue; }
		}

		public T Value
		{
			// Throws InvalidOperationException when empty; GetValue is the non-throwing form.
			get { return _maybeValue.Value; }
		}

		public T GetValue(T defaultValue)
		{
			if (HasValue)
				return Value;
			return defaultValue;
		}

		#endregion

		#region Operator overloading
		/// <summary>
		/// "==" 演算子のオーバーロード
		/// </summary>
		public static bool operator ==(Maybe<T> left, Maybe<T> right)
		{
			// Two nulls are equal through ReferenceEquals; a null left with a non-null right is
			// unequal; otherwise Equals decides.
			if (ReferenceEquals(left, right))
				return true;
			else if (ReferenceEquals(left, null))
				return false;
			else
				return left.Equals(right);
		}

		/// <summary>
		/// "!=" 演算子のオーバーロード
		/// </summary>
		public static bool operator !=(Maybe<T> left, Maybe<T> right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var other = obj as Maybe<T>;
			if (other is Maybe<T> && !ReferenceEquals(other, null))
			{
				// Two empty values are equal; two filled values compare by their contents' Equals.
				if (HasValue != other.HasValue)
					return false;
				if (HasValue)
					return Value.Equals(other.Value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 独自の HashCode を返すメソッド
		/// </summary>
		public override int GetHashCode()
		{
			// Equal contents give equal hashes and every empty value hashes to 0, which keeps the
			// hash consistent with Equals.
			if (HasValue)
				return (this.Value.GetHashCode() * 751);
			return 0;
		}

		/// <summary>
		/// Nullableな値を値にキャストする明示的キャスト
		/// </summary>
		public static explicit operator T(Maybe<T> maybe)
		{
			return maybe.Value;
		}
		#endregion

		public static Maybe<T> Just(T value)
		{
			return new Maybe<T>(new Something<T>(value));
		}

		public Maybe<A> Bind<A>(Func<T, Maybe<A>> f)
		{
			// f is only called when a value is present; an empty input maps to the shared empty
			// Maybe of the new type.
			return HasValue ? f(Value) : Maybe<A>.Nothing;
		}

		public static Maybe<T> Nothing = new Maybe<T>(new Nothing<T>());
	}
	
	class Nothing<T> : IMaybe<T>
	{
		public bool HasValue
		{
			get { return false; }
		}

		public T Value
		{
			get { throw new InvalidOperationException("No Value"); }
		}
	}
	
	class Something<T> : IMaybe<T>
	{
		private readonly T _value;
		public Something(T value)
		{
			// This rejects null references, so a Something always holds a value.
			if (value == null)
				throw new ArgumentNullException("value is null");
			_value = value;
		}

		public bool HasValue
		{
			get { return true; }
		}

		public T Value
		{
			get { return _value; }
		}
	}
}
