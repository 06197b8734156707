/*
 * Holds any object under kind number 16; AdapterFactory gives it null values, generic lists and
 * the types that no other box takes.
 */

internal sealed class ReferenceValue : ValueBase
{
    private object value;

    public object GetContent()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue;
    }

    public override int KindCode
    {
        get { return 16; }
    }

    public override ValueBase Clone()
    {
        ReferenceValue copy = new ReferenceValue();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
