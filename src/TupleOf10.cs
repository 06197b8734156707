/*
 * Holds ten values of independent types immutably and compares them by value. Three items are
 * exposed as properties and the other seven through getters. Equals, GetHashCode and ToString each
 * visit all ten fields in the same order.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class TupleOf10<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 item0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 item1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 toType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T3 item3;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T4 item4;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T5 saveIn;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T6 item6;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T7 fromType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T8 item8;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T9 item9;

    [DebuggerHidden]
    public TupleOf10(T0 item0, T1 item1, T2 toType, T3 item3, T4 item4, T5 saveIn, T6 item6, T7 fromType, T8 item8, T9 item9)
    {
        this.item0 = item0;
        this.item1 = item1;
        this.toType = toType;
        this.item3 = item3;
        this.item4 = item4;
        this.saveIn = saveIn;
        this.item6 = item6;
        this.fromType = fromType;
        this.item8 = item8;
        this.item9 = item9;
    }

    public T0 GetItem0()
    {
        return item0;
    }

    public T1 GetItem1()
    {
        return item1;
    }

    public T2 ToType => toType;

    public T3 GetItem3()
    {
        return item3;
    }

    public T4 GetItem4()
    {
        return item4;
    }

    public T5 SaveIn => saveIn;

    public T6 GetItem6()
    {
        return item6;
    }

    public T7 FromType => fromType;

    public T8 GetItem8()
    {
        return item8;
    }

    public T9 GetItem9()
    {
        return item9;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        // Reference equality short-cuts identical instances; the class has no == overload, so this
        // check does not recurse into Equals.
        if (this == obj)
        {
            return true;
        }
        // The pattern needs exactly the same type arguments, so a tuple with equal values but
        // different generic types is not equal; null also fails here.
        if (obj is not TupleOf10<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9> of)
        {
            return false;
        }
        // Each field uses its type's default EqualityComparer, so null items compare equal to
        // null, and the first mismatch stops the chain.
        if (EqualityComparer<T0>.Default.Equals(item0, of.item0) && EqualityComparer<T1>.Default.Equals(item1, of.item1) && EqualityComparer<T2>.Default.Equals(toType, of.toType) && EqualityComparer<T3>.Default.Equals(item3, of.item3) && EqualityComparer<T4>.Default.Equals(item4, of.item4) && EqualityComparer<T5>.Default.Equals(saveIn, of.saveIn) && EqualityComparer<T6>.Default.Equals(item6, of.item6) && EqualityComparer<T7>.Default.Equals(fromType, of.fromType) && EqualityComparer<T8>.Default.Equals(item8, of.item8))
        {
            return EqualityComparer<T9>.Default.Equals(item9, of.item9);
        }
        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Starting from a fixed seed, each step multiplies the running hash by -1521134295 and
        // adds the next field's hash. Arithmetic wraps on overflow in the default unchecked
        // context. Using the same comparers as Equals keeps equal tuples at equal hashes.
        return (((((((((1397765119 + EqualityComparer<T0>.Default.GetHashCode(item0)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(item1)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(toType)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(item3)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(item4)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(saveIn)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(item6)) * -1521134295 + EqualityComparer<T7>.Default.GetHashCode(fromType)) * -1521134295 + EqualityComparer<T8>.Default.GetHashCode(item8)) * -1521134295 + EqualityComparer<T9>.Default.GetHashCode(item9);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Fills a format string from StringResources with the ten items in field order; null items
        // are passed as null, which string.Format writes as an empty string.
        return string.Format(null, StringResources.Lookup(2038891077), new object[10]
        {
            item0?.ToString(),
            item1?.ToString(),
            toType?.ToString(),
            item3?.ToString(),
            item4?.ToString(),
            saveIn?.ToString(),
            item6?.ToString(),
            fromType?.ToString(),
            item8?.ToString(),
            item9?.ToString()
        });
    }
}
