using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(RalmeRo.Tests.TestApp))]

namespace RalmeRo.Tests
{
    // Headless Avalonia application for view-model and view tests.
    public class TestApp : Application
    {
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

        public override void Initialize()
        {
            Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
        }
    }
}
