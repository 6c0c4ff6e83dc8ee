namespace WinMetroRunner
{
    /// <summary>
    /// The entry point that the XAML build generates: starts the application.
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            Windows.UI.Xaml.Application.Start((p) => new App());
        }
    }
}
