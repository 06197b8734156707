/*
 * Holds a string under kind number 10.
 */

internal sealed class StringValue : ValueBase
{
    private string value;

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        // A non-string value throws InvalidCastException here, while null is stored as is.
        value = (string)newValue;
    }

    public override int KindCode
    {
        get { return 10; }
    }

    public override ValueBase Clone()
    {
        StringValue copy = new StringValue();
        // Copying the reference is enough because strings are immutable, and the element type is
        // carried over next.
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
