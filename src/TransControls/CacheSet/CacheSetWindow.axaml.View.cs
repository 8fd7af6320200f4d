using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Material.Icons;
using Material.Icons.Avalonia;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using SukiUI.Controls;
using Avalonia.Media.Immutable;

namespace RalmeRo.TransControls.CacheSet;
public partial class CacheSetWindow
{
    #region 自己生成代码

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.10.0")]
    internal SukiUI.Controls.InfoBar? InfoMsgBar;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.10.0")]
    internal Avalonia.Controls.Button? ButtonCancel;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.10.0")]
    internal Avalonia.Controls.Button? ButtonOk;

    #endregion
}
