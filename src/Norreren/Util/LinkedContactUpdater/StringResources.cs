namespace Norreren.Util.LinkedContactUpdater
{
    /// <summary>
    /// The settings form's strings are hidden, and stay so: each id gives a placeholder.
    /// </summary>
    internal static class StringResources
    {
        internal static string GetString(int id)
        {
            return "#" + id;
        }
    }
}
