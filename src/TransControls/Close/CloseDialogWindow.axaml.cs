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
    
    private void OnClosed(object? sender, EventArgs e)
    {
        // Runs on a thread-pool thread and is not awaited, so closing never waits for the
        // statistics count and its exceptions go unobserved.
        Task.Run(() =>
        {
            var helper = new ChatSetHelper();
            helper.countChatset();
        });
        
        this.Close();
    }
}
