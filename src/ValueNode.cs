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
	public override int Kind {
		get { return 12; }
	}
	public override ValueBase AssignFrom(ValueBase x) {
		this.DataType = x.DataType;
		int num = x.Kind;
		// Only another value of kind 12 can be copied; DataType is set before the check, so a throw
		// leaves this node with the foreign DataType.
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
		node.DataType = this.DataType;
		return node;
	}
}
