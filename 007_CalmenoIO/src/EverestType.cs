namespace Calmeno.IO
{
    /// <summary>
    /// Тип файла: written high byte first as bytes 6-7 of the header, ahead of the format version
    /// byte, so a vector project reads as version 4.0.x there.
    /// </summary>
    public enum EverestType : ushort
    {
        CalmenoVectorApp = 0x0400,
    }
}
