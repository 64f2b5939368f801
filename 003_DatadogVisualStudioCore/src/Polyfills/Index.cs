#if NETFRAMEWORK
namespace System;

/// <summary>
/// Lets .NET Framework builds compile "from end" indexes such as text[^1].
/// </summary>
internal readonly struct Index
{
    private readonly int value;

    public Index(int value, bool fromEnd = false)
    {
        if (value < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value));
        }

        this.value = fromEnd ? ~value : value;
    }

    public bool IsFromEnd => value < 0;

    public int Value => value < 0 ? ~value : value;

    public int GetOffset(int length) => IsFromEnd ? length - Value : Value;

    public static implicit operator Index(int value) => new(value);
}
#endif
