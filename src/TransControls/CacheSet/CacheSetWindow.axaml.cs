using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace RalmeRo.TransControls.CacheSet;
public partial class CacheSetWindow : SukiUI.Controls.SukiWindow
{
    public CacheSetWindow()
    {
        InitializeComponent();
        this.DataContext = new CacheSetViewModel(this);
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.10.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }

        Avalonia.Controls.INameScope nameScope = Avalonia.Controls.NameScopeExtensions.FindNameScope((Avalonia.LogicalTree.ILogical?)this);
        ButtonCancel = nameScope?.Find<Avalonia.Controls.Button>("ButtonCancel");
        ButtonOk = nameScope?.Find<Avalonia.Controls.Button>("ButtonOk");
        InfoMsgBar = nameScope?.Find<SukiUI.Controls.InfoBar>("InfoMsgBar");
    }
}
