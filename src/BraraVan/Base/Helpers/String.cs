namespace BraraVan.Base.Helpers
{
    /// <summary>
    /// Separators for splitting text into lines and words.
    /// </summary>
    public static class String
    {
        public static readonly string[] linesSplitter = { "\r\n", "\n", "\r" };
        public static readonly char[] spaceSplitter = { ' ' };
    }
}
