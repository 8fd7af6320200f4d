// Stands in for SukiUI's SukiTheme: the Fluent theme plus the templates of the stand-in controls (SukiTheme.axaml).
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace SukiUI;

public class SukiTheme : Styles
{
    public SukiTheme() => AvaloniaXamlLoader.Load(this);
}
