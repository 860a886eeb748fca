namespace AppRuntime
{
    /// <summary>
    /// The hidden start-up step that Bootstrapper runs. It stays hidden: nothing is set up here.
    /// </summary>
    internal static class StartupBootstrap
    {
        internal static void kLjw4iIsCLsZtxc4lksN0j()
        {
        }
    }
}
