/*
 * Holds shared Type references and one lock object. IsGenericOf is true only for a constructed
 * generic type whose definition equals GenericListType.
 */
using System;

#pragma warning disable 1591

static class TypeRegistry
{
	public static readonly Type EnumerableType;
	public static readonly Type GenericListType = typeof(System.Collections.Generic.List<>);
	public static readonly Type DictionaryType;
	public static readonly Type ArrayType;
	public static bool IsGenericOf(Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == GenericListType;
	}
}

static class SyncRoot2
{
	public static readonly object SharedLock = new object();
}
#pragma warning restore 1591
