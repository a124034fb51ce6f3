using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// A resource type or name: either a 16-bit ordinal or a string. Two ids are equal when both are
/// the same ordinal or both are the same string (compared exactly); an ordinal never equals a
/// string.
/// </summary>
public sealed class ResourceId
{
    private readonly uint ordinal;
    private readonly string name;
    private IntPtr nameHandle;

    public ResourceId(uint ordinal)
    {
        this.ordinal = ordinal;
    }

    public ResourceId(string name)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name));
        }
        this.name = name;
    }

    public ResourceId(Win32Resources.ResourceTypes type) : this((uint)type)
    {
    }

    /// <summary>
    /// Takes a value as the Windows resource functions pass it: a MAKEINTRESOURCE ordinal when its
    /// high bits are zero, otherwise a pointer to a null-terminated UTF-16 string.
    /// </summary>
    public ResourceId(IntPtr value)
    {
        if (((ulong)value.ToInt64() >> 16) == 0)
        {
            this.ordinal = (uint)value.ToInt64();
        }
        else
        {
            this.name = Marshal.PtrToStringUni(value);
        }
    }

    ~ResourceId()
    {
        if (this.nameHandle != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(this.nameHandle);
        }
    }

    public bool IsOrdinal()
    {
        return this.name == null;
    }

    public int GetOrdinal()
    {
        return (int)this.ordinal;
    }

    public string GetStringName()
    {
        return this.name;
    }

    /// <summary>
    /// The value to pass to the Windows resource functions: the ordinal itself, or a pointer to the
    /// name as a UTF-16 string that lives as long as this id.
    /// </summary>
    public IntPtr GetHandle()
    {
        if (IsOrdinal())
        {
            return new IntPtr(this.ordinal);
        }
        if (this.nameHandle == IntPtr.Zero)
        {
            IntPtr handle = Marshal.StringToHGlobalUni(this.name);
            if (Interlocked.CompareExchange(ref this.nameHandle, handle, IntPtr.Zero) != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(handle);
            }
        }
        return this.nameHandle;
    }

    /// <summary>
    /// True when this is the ordinal of a predefined resource type.
    /// </summary>
    public bool TryGetResourceType(out Win32Resources.ResourceTypes type)
    {
        type = (Win32Resources.ResourceTypes)this.ordinal;
        return IsOrdinal() && Enum.IsDefined(typeof(Win32Resources.ResourceTypes), type);
    }

    public Win32Resources.ResourceTypes GetResourceType()
    {
        return (Win32Resources.ResourceTypes)this.ordinal;
    }

    /// <summary>
    /// A predefined type by its RT_ name, another ordinal as its number, a string as itself.
    /// </summary>
    public string GetDisplayName()
    {
        Win32Resources.ResourceTypes type;
        if (TryGetResourceType(out type))
        {
            return type.ToString();
        }
        return ToString();
    }

    public override string ToString()
    {
        return IsOrdinal() ? this.ordinal.ToString(CultureInfo.InvariantCulture) : this.name;
    }

    public override bool Equals(object obj)
    {
        ResourceId other = obj as ResourceId;
        if (other == null)
        {
            return false;
        }
        if (IsOrdinal() || other.IsOrdinal())
        {
            return IsOrdinal() && other.IsOrdinal() && this.ordinal == other.ordinal;
        }
        return string.Equals(this.name, other.name, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
        return IsOrdinal() ? this.ordinal.GetHashCode() : StringComparer.Ordinal.GetHashCode(this.name);
    }

    public static bool operator ==(ResourceId left, ResourceId right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
        {
            return false;
        }
        return left.Equals(right);
    }

    public static bool operator !=(ResourceId left, ResourceId right)
    {
        return !(left == right);
    }
}
