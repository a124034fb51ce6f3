using System.Reflection;
using System;

internal sealed class MethodTarget : ValueBase
{
	private MethodBase method;

	public MethodBase GetMethod() { return method; }
	public void SetMethod(MethodBase x) { method = x; }

	public IntPtr GetFunctionPointer() { return GetMethod().MethodHandle.GetFunctionPointer(); }

	public override object Value
	{
		get { return this.GetMethod(); }
		set { this.SetMethod((MethodBase)value); }
	}

	public override int Kind
	{
		// 23 is the kind code this type reports; CopyFrom only accepts sources with the same code.
		get { return 23; }
	}

	public override ValueBase CopyFrom(ValueBase other)
	{
		// Tag is copied before the kind check, so a rejected source still overwrites the tag.
		this.SetTag(other.GetTag());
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
		methodInfo.SetTag(this.GetTag());
		return methodInfo;
	}
}
