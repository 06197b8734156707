/*
 * Holds a struct instance under kind number 13; AdapterFactory passes it to the constructor.
 */

internal sealed class ObjectValue : ValueBase
{
    private object value;

    public ObjectValue(object initial)
    {
        value = initial;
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
        get { return 13; }
    }

    public override ValueBase Clone()
    {
        ObjectValue copy = new ObjectValue(value);
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
