/*
 * Immutable two-value tuple with value equality. Two pairs are equal when both parts compare equal
 * under the default equality comparers, and the hash combines both part hashes so equal pairs hash
 * alike.
 */
using System.Diagnostics;

internal sealed class Pair<T0, T1> {
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerHidden]
	public Pair(T0 firstValue, T1 secondValue) {
		first = firstValue;
		second = secondValue;
	}

	public T0 GetFirst() {
		return first;
	}

	public T1 GetSecond() {
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj) {
		var other = obj as Pair<T0, T1>;
		// The reference check returns early for the same instance, and a null obj or one of
		// another type yields false.
		if (this == other || (other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second))) {
			return true;
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode() {
		// The hash is (seed + hash(first)) * multiplier + hash(second). A null part adds 0 through
		// the default comparer.
		return (1760799623 + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString() {
		// A null part is passed as a null string, which string.Format renders as empty.
		return string.Format((global::System.IFormatProvider)null, StringResources.Lookup(2038891051), new object[2] {
			first != null ? first.ToString() : null,
			second != null ? second.ToString() : null
		});
	}
}
