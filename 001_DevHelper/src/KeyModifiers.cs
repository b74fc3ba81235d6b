namespace DevHelper
{
    /// <summary>
    /// Bit flags that combine with OR, e.g. Alt|Shift gives 5.
    /// </summary>
    public enum KeyModifiers : int
    {
        None = 0,
        Alt = 1 << 0,
        Control = 1 << 1,
        Shift = 1 << 2,
        Windows = 1 << 3
    }
}
