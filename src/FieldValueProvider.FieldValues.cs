/*
 * Lists the values of this class's own public instance fields as Counter objects through
 * reflection.
 */
using System.Collections.Generic;
using System.Reflection;

internal sealed partial class FieldValueProvider
{
    public IEnumerable<Counter> GetFieldValues()
    {
        // A field holding a value that is not a Counter makes the cast throw InvalidCastException
        // while the caller iterates.
        FieldInfo[] fields = typeof(FieldValueProvider).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
        foreach (FieldInfo field in fields)
        {
            yield return (Counter)field.GetValue(this);
        }
    }
}
