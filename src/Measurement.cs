/// <summary>
/// Immutable pair of a tick count and an extra integer.
/// </summary>
internal struct Measurement {
	int extra;
	long ticks;

	public Measurement(long ticks, int extra) {
		this.ticks = ticks;
		this.extra = extra;
	}
	public int GetExtra() {
		return extra;
	}
	public long GetTicks() {
		return ticks;
	}
}
