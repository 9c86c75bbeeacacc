/// <summary>
/// Holds four unsigned 32-bit fields as a mutable value type, so assignment copies all four.
/// </summary>
struct ABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
