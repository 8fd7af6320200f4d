// Stands in for SukiUI's SukiTheme: the templates of the stand-in controls (SukiTheme.axaml); FluentTheme comes from the app.
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace SukiUI;

public class SukiTheme : Styles
{
    public SukiTheme() => AvaloniaXamlLoader.Load(this);
}
