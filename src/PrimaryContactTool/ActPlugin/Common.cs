namespace PrimaryContactTool.ActPlugin
{
    public static class Common
    {
        /// <summary>The yes/no contact field that marks a company's primary contact.</summary>
        public const string PrimaryField = "Primary Contact";
    }
}
