using System;
using System.Drawing.Design;
using System.Windows.Forms;

/// <summary>
/// Binds a field of an object instance.
/// </summary>
internal sealed class FieldBinding : UnsupportedValueBase
{
    /// <summary>
    /// Instance whose field is bound; copied by reference, so copies share the same target object.
    /// </summary>
    private object target;
    private System.Reflection.FieldInfo field;
    private UnsupportedValueBase link;

    /// <summary>
    /// Initializes a new instance of the <see cref="FieldBinding"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="fieldInfo">The field info.</param>
    public FieldBinding(System.Reflection.FieldInfo fieldInfo, object value)
    {
        SetField(fieldInfo);
        SetTarget(value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FieldBinding"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="fieldInfo">The field info.</param>
    /// <param name="parent">The parent.</param>
    public FieldBinding(System.Reflection.FieldInfo fieldInfo, object value, UnsupportedValueBase parent)
        : this(fieldInfo, value)
    {
        SetLink(parent);
    }

    /// <summary>
    /// Used only by the copy method, which fills every field itself.
    /// </summary>
    private FieldBinding()
    {
    }

    #region Properties
    /// <summary>
    ///  Returns the object instance.
    /// </summary>
    public object GetTarget()
    {
        return this.target;
    }

    private void SetTarget(object value)
    {
        this.target = value;
    }

    /// <summary>
    /// Returns the FieldInfo
    /// </summary>
    public System.Reflection.FieldInfo GetField()
    {
        return this.field;
    }

    private void SetField(System.Reflection.FieldInfo value)
    {
        this.field = value;
    }

    /// <summary>
    /// Get the parent
    /// </summary>
    public UnsupportedValueBase GetLink()
    {
        return this.link;
    }

    private void SetLink(UnsupportedValueBase value)
    {
        this.link = value;
    }
    #endregion

    #region Public Methods
    public override int Kind
    {
        // Kind identifier 18 is what AssignFrom checks before casting, so it must stay unique to
        // this type.
        get { return 18; }
    }
    /// <summary>
    /// Copies the values of the given FieldBinding into this instance.
    /// </summary>
    public override ValueBase AssignFrom(ValueBase info)
    {
        // The link is not taken from the source here, unlike Clone, so the existing
        // parent is kept.
        DataType = info.DataType;
        switch (info.Kind)
        {
            case 18:
                FieldBinding copied = (FieldBinding)info;
                SetTarget(copied.GetTarget());
                SetField(copied.GetField());
                break;
            default:
                // Any other kind is rejected rather than partially copied.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    /// <summary>
    /// Copy this FieldBinding's Info into a new instance.
    /// </summary>
    public override ValueBase Clone()
    {
        // Unlike AssignFrom, this copy also carries the link over.
        FieldBinding copy = new FieldBinding();
        copy.SetTarget(GetTarget());
        copy.SetField(GetField());
        copy.SetLink(GetLink());
        copy.DataType = DataType;
        return copy;
    }
    #endregion
}
