namespace IXTERIX.Text
{
    /// <summary>
    /// ISO 639-1 言語コード (the script's language attribute values)
    /// </summary>
    public static class ISO639
    {
        public const string JA = "ja";
        public const string EN = "en";
        public const string ZH = "zh";
        public const string KO = "ko";
    }
}
