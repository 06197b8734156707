/*
 * Base for values with no readable content: reading or setting the boxed value throws, and IsEmpty
 * always reports true.
 */
using System;

internal abstract class UnsupportedValue : ValueBase
{
    protected UnsupportedValue()
    {
    }

    public override object GetBoxedValue()
    {
        throw new InvalidOperationException();
    }

    public override void SetValue(object value)
    {
        throw new InvalidOperationException();
    }

    public override bool IsEmpty()
    {
        return true;
    }
}
