namespace DocumentBuilder.Core.Configuration
{
    public static class DocumentBuilderConfiguration
    {
        public const string PreDelimeter = "[[";
        public const string PostDelimeter = "]]";
        public const string ReplaceIfNull = "=ReplaceIfNull";
    }
}
