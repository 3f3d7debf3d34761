// Stand-in for the Nemerle runtime library, which no package registry serves. It holds only the
// members that the program's files call, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Nemerle
{
    /// <summary>Keeps the namespace that the program's usings name.</summary>
    internal static class NamespaceMarker { }
}

namespace Nemerle.Utility
{
    /// <summary>Keeps the namespace that the program's usings name.</summary>
    internal static class NamespaceMarker { }
}

namespace Nemerle.Core
{
    /// <summary>Immutable singly linked list: a Cons cell (head and tail) or the empty Nil.</summary>
    public abstract class list<T> : IEnumerable<T>
    {
        public sealed class Cons : list<T>
        {
            public readonly T hd;
            public readonly list<T> tl;

            public Cons(T hd, list<T> tl)
            {
                this.hd = hd;
                this.tl = tl;
            }
        }

        public sealed class Nil : list<T>
        {
            public static readonly Nil _N_constant_object = new Nil();

            private Nil() { }
        }

        public static list<T> FromArray(params T[] items)
        {
            list<T> result = Nil._N_constant_object;
            for (var i = items.Length - 1; i >= 0; i--)
                result = new Cons(items[i], result);
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var cons = this as Cons; cons != null; cons = cons.tl as Cons)
                yield return cons.hd;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>An optional value: Some holding a value, or the single None.</summary>
    public abstract class option<T>
    {
        public sealed class Some : option<T>
        {
            public readonly T val;

            public Some(T val)
            {
                this.val = val;
            }

            public override string ToString()
            {
                return "Some(" + val + ")";
            }
        }

        public sealed class None : option<T>
        {
            public static readonly None _N_constant_object = new None();

            private None() { }

            public override string ToString()
            {
                return "None";
            }
        }

        public bool IsSome
        {
            get { return this is Some; }
        }

        public bool HasValue
        {
            get { return IsSome; }
        }

        public T Value
        {
            get
            {
                var some = this as Some;
                if (some == null)
                    throw new InvalidOperationException("The option holds no value.");
                return some.val;
            }
        }

        public T WithDefault(T defaultValue)
        {
            var some = this as Some;
            return some == null ? defaultValue : some.val;
        }
    }

    /// <summary>Thrown when no case of a match fits the value.</summary>
    public class MatchFailureException : Exception
    {
    }
}

namespace Nemerle.Builtins
{
    public class Tuple<T0, T1>
    {
        public readonly T0 Field0;
        public readonly T1 Field1;

        public Tuple(T0 field0, T1 field1)
        {
            Field0 = field0;
            Field1 = field1;
        }
    }

    public class Tuple<T0, T1, T2>
    {
        public readonly T0 Field0;
        public readonly T1 Field1;
        public readonly T2 Field2;

        public Tuple(T0 field0, T1 field1, T2 field2)
        {
            Field0 = field0;
            Field1 = field1;
            Field2 = field2;
        }
    }

    public class Tuple<T0, T1, T2, T3>
    {
        public readonly T0 Field0;
        public readonly T1 Field1;
        public readonly T2 Field2;
        public readonly T3 Field3;

        public Tuple(T0 field0, T1 field1, T2 field2, T3 field3)
        {
            Field0 = field0;
            Field1 = field1;
            Field2 = field2;
            Field3 = field3;
        }
    }

    /// <summary>A function value; From wraps a delegate.</summary>
    public abstract class Function<R>
    {
        public abstract R apply();

        public static Function<R> From(Func<R> function)
        {
            return new FromDelegate(function);
        }

        private sealed class FromDelegate : Function<R>
        {
            private readonly Func<R> _function;

            public FromDelegate(Func<R> function) { _function = function; }

            public override R apply() { return _function(); }
        }
    }

    public abstract class Function<T, R>
    {
        public abstract R apply(T arg);

        public static Function<T, R> From(Func<T, R> function)
        {
            return new FromDelegate(function);
        }

        private sealed class FromDelegate : Function<T, R>
        {
            private readonly Func<T, R> _function;

            public FromDelegate(Func<T, R> function) { _function = function; }

            public override R apply(T arg) { return _function(arg); }
        }
    }

    public abstract class Function<T1, T2, R>
    {
        public abstract R apply(T1 arg1, T2 arg2);
    }
}

namespace Nemerle.Collections
{
    /// <summary>
    /// Nemerle's Hashtable adds members of its own to Dictionary, such as a Get that returns an
    /// option; this stub adds none.
    /// </summary>
    public class Hashtable<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public static class CollectionExtensions
    {
        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsEmpty(this ICollection collection)
        {
            return collection.Count == 0;
        }
    }
}
