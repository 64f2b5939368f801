namespace System;

/// <summary>
/// Lets the from-end index operator, as in text[^1], compile on .NET Framework 4.7.2.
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

    public int Value => value < 0 ? ~value : value;

    public bool IsFromEnd => value < 0;

    public static implicit operator Index(int value) => new(value);

    /// <summary>
    /// For a length of 5, ^1 gives 4 and 1 gives 1.
    /// </summary>
    public int GetOffset(int length) => IsFromEnd ? length - Value : Value;
}
