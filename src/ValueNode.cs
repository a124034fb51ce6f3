using System;

internal sealed class ValueNode : UnsupportedValueBase {
	private ValueBase value;
	public ValueNode() {
	}
	public ValueBase GetValue() {
		return value;
	}
	public void SetValue(ValueBase x) {
		value = x;
	}
	public override int KindId {
		get { return 12; }
	}
	public override ValueBase CopyFrom(ValueBase x) {
		this.SetKey(x.GetKey());
		int num = x.KindId;
		// Only another value of kind 12 can be copied; the key is set before the check, so a throw
		// leaves this node with the foreign key.
		if (num==12) {
			this.SetValue(((ValueNode)x).GetValue());
		} else {
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}
	public override ValueBase Clone() {
		ValueNode node = new ValueNode();
		// The stored value is shared with the clone, not copied in depth.
		node.SetValue(this.GetValue());
		node.SetKey(this.GetKey());
		return node;
	}
}
