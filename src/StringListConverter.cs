using System.ComponentModel;

/// <summary>Offers a list of standard string values.</summary>
internal sealed class StringListConverter : StringConverter
{
    /// <summary>The user display names.</summary>
    private readonly string[] values;

    /// <summary>Creates a standard values converter instance.</summary>
    /// <param name="values">User display names, for UI presentation.</param>
    public StringListConverter(string[] values) => this.values = values;

    #region Public methods

    /// <summary>True, a list of standard values is offered.</summary>
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

    /// <summary>False, other text can also be entered.</summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

    /// <summary>Returns names of the combo items.</summary>
    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) => new(values);

    #endregion
}
