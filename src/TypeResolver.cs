/*
 * Reduces a declared type before AdapterFactory picks a wrapper: a Nullable<T> stands for its T,
 * any other type for itself.
 */
using System;

internal static class TypeResolver
{
    public static Type ToUnderlyingType(Type t)
    {
        return Nullable.GetUnderlyingType(t) ?? t;
    }
}
