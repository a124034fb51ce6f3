using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Immutable pair with value equality; two pairs are equal when both items compare equal under the
/// default comparers.
/// </summary>
internal sealed class Pair<T0, T1> {
	/// <summary>Gets the first item of the pair.</summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly T0 first;
	/// <summary>Gets the second item of the pair.</summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly T1 second;

	[DebuggerHidden]
	public Pair(T0 firstItem, T1 secondItem) {
		first = firstItem;
		second = secondItem;
	}
	/// <summary>Gets the first item of the pair.</summary>
	public T0 GetFirst() {
		return first;
	}
	/// <summary>Gets the second item of the pair.</summary>
	public T1 GetSecond() {
		return second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj) {
		Pair<T0, T1> p = obj as Pair<T0, T1>;
		// Reference equality short-circuits; a null or differently typed argument yields false.
		return (object)this == (object)p ||
			p != null &&
			EqualityComparer<T0>.Default.Equals(first, p.first) &&
			EqualityComparer<T1>.Default.Equals(second, p.second);
	}

	[DebuggerHidden]
	public override int GetHashCode() {
		// Mixes both item hashes so pairs that differ only by item order usually hash differently;
		// null items hash without throwing.
		return (-1647060711 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 +
			EqualityComparer<T1>.Default.GetHashCode(second);
	}

	[DebuggerHidden]
	public override string ToString() {
		// Null items are passed as null format arguments rather than calling ToString on them.
		return string.Format(null, StringTable.Get(2071037072), first != null ? first.ToString() : null, second != null ? second.ToString() : null);
	}
}
