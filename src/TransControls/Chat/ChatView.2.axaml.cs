using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;


namespace RalmeRo.TransControls.Chat
{
    /// <summary>
    /// 聊天视图，适配Avalonia
    /// </summary>
    public partial class ChatView : UserControl
    {
        /// <summary>
        /// 行应用转换器资源
        /// </summary>
        private static readonly ProxyApplyRowConverter ApplyRowConverter = new ProxyApplyRowConverter();

        /// <summary>
        /// 行号模板：显示所在行的 Tag，居中
        /// </summary>
        private static readonly FuncDataTemplate<object> RowIndexTemplate = new FuncDataTemplate<object>((item, scope) => new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("Tag")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(DataGridRow)
                }
            }
        });

        /// <summary>
        /// The row-number template and the row-apply converter are static, so all chat views share
        /// one instance of each, and the constructor only builds the layout.
        /// </summary>
        public ChatView()
        {
            // InitializeComponent must run before anything else in the constructor, because the
            // controls declared in the AXAML file do not exist until it loads them.
            InitializeComponent();
        }
    }
}
