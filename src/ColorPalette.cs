/*
 * Maps changed and default colors onto the theme's caution and success backgrounds.
 */
using System.Drawing;

public static class ColorPalette {
   public static Color GetChangedColor() {
      return ThemeManager.GetCautionBackColor();
   }

   public static Color GetDefaultColor() {
      return ThemeManager.GetSuccessBackColor();
   }
}
