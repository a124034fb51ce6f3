/*
 * A string converter that offers a fixed list of suggested values, read from StringTable once when
 * the class initializes. It still accepts free text because the list is not exclusive.
 */
using System.ComponentModel;

public sealed class StandardValuesStringConverter : StringConverter {
  public StandardValuesStringConverter() : base() {
  }

  /// <summary>
  /// These 21 entries are returned by GetStandardValues in the order they appear here.
  /// </summary>
  private static readonly string[] standardValues = {
    StringTable.Get(2071044270),
    StringTable.Get(2071044307),
    StringTable.Get(2071044294),
    StringTable.Get(2071044299),
    StringTable.Get(2071044345),
    StringTable.Get(2071044329),
    StringTable.Get(2071060864),
    StringTable.Get(2071060924),
    StringTable.Get(2071060761),
    StringTable.Get(2071060904),
    StringTable.Get(2071060978),
    StringTable.Get(2071060775),
    StringTable.Get(2071060813),
    StringTable.Get(2071061116),
    StringTable.Get(2071061143),
    StringTable.Get(2071061171),
    StringTable.Get(2071061208),
    StringTable.Get(2071061096),
    StringTable.Get(2071061403),
    StringTable.Get(2071061012),
    StringTable.Get(2071055046),
  };

  public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
    return true;
  }

  public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
    // Returning false lets the edited value be any string, not only one from the list.
    return false;
  }

  public override TypeConverter.StandardValuesCollection GetStandardValues(
    ITypeDescriptorContext context) {

    // The context is ignored, so every call yields the same 21 values.
    return new TypeConverter.StandardValuesCollection(standardValues);
  }
}
