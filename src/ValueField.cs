/*
 * Holds an object together with a FieldInfo and copies both, plus the element type, between
 * instances.
 */
using System;
using System.Reflection;

internal sealed class ValueField : UnsupportedValue
{
    private object fieldValue;

    private FieldInfo fieldInfo;

    public object GetValue()
    {
        return fieldValue;
    }

    public void SetFieldValue(object value)
    {
        fieldValue = value;
    }

    public FieldInfo GetField()
    {
        return fieldInfo;
    }

    public void SetField(FieldInfo field)
    {
        fieldInfo = field;
    }

    public override int KindCode
    {
        get { return 14; }
    }

    /// <summary>
    /// The element type is copied before the check. A source whose KindCode is not 14 therefore
    /// throws ArgumentOutOfRangeException, yet this instance keeps the new element type.
    /// </summary>
    public override ValueBase Assign(ValueBase other)
    {
        SetElementType(other.GetElementType());
        var num = other.KindCode;
        if (num == 14)
        {
            SetFieldValue(((ValueField) other).GetValue());
            SetField(((ValueField) other).GetField());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    /// <summary>
    /// The copy is shallow: the held object and FieldInfo are shared, not duplicated.
    /// </summary>
    public override ValueBase Clone()
    {
        var valueField = new ValueField();
        valueField.SetFieldValue(fieldValue);
        valueField.SetField(fieldInfo);
        valueField.SetElementType(GetElementType());
        return valueField;
    }
}
