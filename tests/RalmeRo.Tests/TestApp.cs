using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(RalmeRo.Tests.TestApp))]
// Tests share one data folder setting (XDG_CONFIG_HOME), so they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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
