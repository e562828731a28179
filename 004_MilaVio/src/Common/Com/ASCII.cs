namespace MilaVio.Common.Com
{
    /// <summary>
    /// ASCII control characters that end the text frames of serial devices.
    /// </summary>
    public static class ASCII
    {
        public const byte LF = 0x0A;
        public const byte CR = 0x0D;
    }
}
