/*
 * Decides whether two Type objects match by shape. By-ref, pointer and array wrappers must appear
 * on both sides and are peeled off recursively, and arrays must also have equal rank. Constructed
 * generics are reduced to their generic definitions before the final identity check. For example,
 * List<int> and List<string> both become List<>, so they match. int[] and int[,] fail on rank 1
 * against rank 2. Two nulls match at the first check, while one null alone does not.
 */
using System;

static class TypeComparer
{
    public static bool AreTypesEqual(Type left, Type right)
    {
        if (left == right)
        {
            return true;
        }
        if ((object)left == null || (object)right == null)
        {
            return false;
        }
        if (left.IsByRef)
        {
            if (!right.IsByRef)
            {
                return false;
            }
            return AreTypesEqual(left.GetElementType(), right.GetElementType());
        }
        if (right.IsByRef)
        {
            return false;
        }
        if (left.IsPointer)
        {
            if (!right.IsPointer)
            {
                return false;
            }
            return AreTypesEqual(left.GetElementType(), right.GetElementType());
        }
        if (right.IsPointer)
        {
            return false;
        }
        if (left.IsArray)
        {
            if (!right.IsArray)
            {
                return false;
            }
            if (left.GetArrayRank() != right.GetArrayRank())
            {
                return false;
            }
            return AreTypesEqual(left.GetElementType(), right.GetElementType());
        }
        if (right.IsArray)
        {
            return false;
        }
        if (left.IsGenericType && !left.IsGenericTypeDefinition)
        {
            left = left.GetGenericTypeDefinition();
        }
        if (right.IsGenericType && !right.IsGenericTypeDefinition)
        {
            right = right.GetGenericTypeDefinition();
        }
        if (left == right)
        {
            return true;
        }
        return false;
    }
}
