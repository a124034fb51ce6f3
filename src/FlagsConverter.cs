/*
 * Shows uint values in the property grid as a prefixed formatted string and parses them back. Text
 * with the prefix is read as hex, other text as plain decimal.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

public sealed class FlagsConverter : UInt32Converter {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
        // Only uint to string is customized; every other conversion falls through to
        // UInt32Converter.
        if (destinationType == typeof(string) && value is uint) {
            return StringTable.LookupString(2071041120) + ((uint)value).ToString(StringTable.LookupString(2071061061));
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
        string text = value as string;
        if (text != null) {
            text = text.Trim();
            uint result;
            // Substring(2) drops the first two characters, the prefix. NumberStyles.None accepts
            // digits only, so a sign or a thousands separator fails.
            if (text.StartsWith(StringTable.LookupString(2071041120), StringComparison.OrdinalIgnoreCase) ? uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) : uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out result)) {
                return result;
            }

            // Any unparsable string throws instead of reaching the base converter.
            throw new FormatException(LocalizedStrings.brm());
        }

        return base.ConvertFrom(context, culture, value);
    }
}
