/*
 * Returns the first element of a list or an array, or the type's default value when it is empty,
 * and throws ArgumentNullException for a null collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class FirstElements {
	internal static T FirstOrDefault<T>(List<T> list) {
		if (list == null) {
			throw new ArgumentNullException();
		}
		if (list.Count <= 0) {
			return default(T);
		}
		return list[0];
	}

	internal static T FirstOrDefault<T>(T[] items) {
		if (items == null) {
			throw new ArgumentNullException();
		}
		if (items.Length == 0) {
			return default(T);
		}
		return items[0];
	}
}
