internal class Bootstrapper {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static Bootstrapper() {
        Initialize();
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void Initialize() {
        AppRuntime.StartupBootstrap.kLjw4iIsCLsZtxc4lksN0j();
    }
}
