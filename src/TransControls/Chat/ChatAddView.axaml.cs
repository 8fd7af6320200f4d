using Avalonia.Controls;
using Avalonia.Data;
using RalmeRo.TransControls.Util;

namespace RalmeRo.TransControls.Chat;

public partial class ChatAddView : UserControl
{
    private static readonly TagToIsCheckedConverter TagToIsChecked = new TagToIsCheckedConverter();

    public ChatAddView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 聊天工具单选：每项的选中状态绑定 ChatType，参数为该项
    /// </summary>
    public ChatAddView(ChatAddViewModel vm) : this()
    {
        DataContext = vm;
        foreach (var item in vm.ChatTypeItems)
        {
            var radio = new RadioButton
            {
                Content = item.ChatName,
                GroupName = "ChatTypeRadio",
                Margin = new Avalonia.Thickness(0, 0, 10, 0),
                [!RadioButton.IsCheckedProperty] = new Binding(nameof(ChatAddViewModel.ChatType))
                {
                    Mode = BindingMode.TwoWay,
                    Converter = TagToIsChecked,
                    ConverterParameter = item
                }
            };
            ChatTypePanel.Children.Add(radio);
        }
    }
}
