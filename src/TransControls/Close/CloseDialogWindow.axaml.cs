using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using SukiUI.Controls;
using RalmeRo.Models.ChatSet;

namespace RalmeRo.TransControls.Close;

/// <summary>
/// 关闭对话框窗口
/// </summary>
public partial class CloseDialogWindow : SukiWindow
{
    public CloseDialogWindow()
    {
        InitializeComponent();
        DataContext = new CloseDialogViewModel(this);
        
        Closed += OnClosed;
    }
    
    /// <summary>关闭时提交的统计；退出程序前等它完成</summary>
    internal Task? CountTask { get; private set; }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Runs on a thread-pool thread; the exit (OkCommand) waits for it, a cancel does not.
        CountTask = Task.Run(() =>
        {
            var helper = new ChatSetHelper();
            return helper.countChatset();
        });
        
        this.Close();
    }
}
