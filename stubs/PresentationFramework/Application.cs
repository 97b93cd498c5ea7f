// Stand-in for WPF's PresentationFramework, which Mono lacks. It lies beside the program so that
// Mono loads it in place of the real one; no WPF application runs here, so Current is always null.
namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;
    }
}
