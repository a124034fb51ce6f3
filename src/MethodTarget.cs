using System.Reflection;
using System;

internal sealed class MethodTarget : ValueBase
{
	private MethodBase method;

	public MethodBase GetMethod() { return method; }
	public void SetMethod(MethodBase x) { method = x; }

	public IntPtr GetFunctionPointer() { return GetMethod().MethodHandle.GetFunctionPointer(); }

	public override object BoxedValue
	{
		get { return this.GetMethod(); }
	}

	public override void SetValue(object value) { this.SetMethod((MethodBase)value); }

	public override int Kind
	{
		// 23 is the kind code this type reports; AssignFrom only accepts sources with the same code.
		get { return 23; }
	}

	public override ValueBase AssignFrom(ValueBase other)
	{
		// DataType is copied before the kind check, so a rejected source still overwrites it.
		this.DataType = other.DataType;
		int num = other.Kind;
		if (num != 23)
			throw new ArgumentOutOfRangeException();
		this.SetMethod(((MethodTarget)other).GetMethod());
		return this;
	}

	public override ValueBase Clone()
	{
		MethodTarget methodInfo = new MethodTarget();
		methodInfo.SetMethod(this.method);
		methodInfo.DataType = this.DataType;
		return methodInfo;
	}
}
