/*
 * Decides once, in the static constructor, whether this assembly accepts partially trusted
 * callers, and caches the answer for IsPartiallyTrusted. On a runtime below major version 4, or if
 * the attribute scan throws, the result is false.
 */
using System;
using System.Reflection;
using System.Security;

internal static class PartialTrustCheck {
  private static readonly bool isPartiallyTrusted;

  static PartialTrustCheck() {
    isPartiallyTrusted = ComputeIsPartiallyTrusted();
  }

  private static bool ComputeIsPartiallyTrusted() {
    try {
      if (Environment.Version.Major < 4) {
        return false;
      }

      var assembly = typeof(PartialTrustCheck).Assembly;
      Type attributeType;
      var securityAssembly = typeof(SecurityCriticalAttribute).Assembly;
      var allowsPartialTrust = false;

      // The scan covers every assembly-level attribute. Only an
      // AllowPartiallyTrustedCallersAttribute sets the flag. A matching attribute from the
      // SecurityCriticalAttribute assembly whose byte property is not 2 returns false at once,
      // whatever came before it.
      foreach (var attribute in assembly.GetCustomAttributes(false)) {
        if (attribute is AllowPartiallyTrustedCallersAttribute) {
          allowsPartialTrust = true;
        }
        else {
          attributeType = attribute.GetType();
          if ((attributeType.Assembly == securityAssembly)
            && StringComparer.Ordinal.Equals(StringTable.Get(2071037356), attributeType.FullName)
            && ((byte) attributeType.GetProperty(StringTable.Get(2071037425)).GetValue(attribute, null) != 2)) {
            return false;
          }
        }
      }

      return allowsPartialTrust;
    }
    catch {
      return false;
    }
  }

  public static bool IsPartiallyTrusted() {
    return isPartiallyTrusted;
  }
}
