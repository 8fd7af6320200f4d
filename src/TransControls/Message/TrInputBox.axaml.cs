/*
 * A dialog for renaming a chat. The view model loads the chat's current title through
 * ChatSetHelper by chat id, and the window binds to that title. OK either rejects a blank entry
 * with a message box or stores the trimmed title and closes with true, while Cancel closes with
 * false.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Message
{
    internal partial class TrInputBoxViewModel : ViewModelBase
    {
        /// <summary>
        /// Chat whose title is read at construction and written back by setNewTitle.
        /// </summary>
        long _chatId = 0;
        [ObservableProperty]
        bool _isShowCancel = true;  
        [ObservableProperty]
        private string _chatTitle = string.Empty;
        public TrInputBoxViewModel(long chatId,bool isShowCancel=true)
        {
            _chatId = chatId;
            ChatSetHelper helper = new ChatSetHelper();
            // The backing fields are set directly, so no change notification is raised; the
            // instance is not yet a DataContext at this point.
            _chatTitle = helper.getChatSetTitle(chatId);
            _isShowCancel = isShowCancel;   
        }     
        /// <summary>
        /// Trimmed text such as "  Team  " is saved as "Team"; whitespace-only text saves nothing.
        /// </summary>
        public void setNewTitle()
        {
            string title=ChatTitle.Trim();
            if (!string.IsNullOrEmpty(title))
            {
                //入库
                ChatSetHelper helper = new ChatSetHelper();
                helper.setChatSetTitle(_chatId, title);
            }   
        }

    }
}

namespace RalmeRo.TransControls.Message
{
    /// <summary>
    /// 修改聊天名称窗口，确定时返回 true
    /// </summary>
    public partial class TrInputBox : SukiUI.Controls.SukiWindow
    {
        public TrInputBox()
        {
            InitializeComponent();
        }

        public TrInputBox(long chatId, bool isShowCancel = true) : this()
        {
            DataContext = new TrInputBoxViewModel(chatId, isShowCancel);
        }

        private async void ButtonOk_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Only when DataContext is the view model is the title validated and saved; a window
            // built with the parameterless constructor closes with true without saving anything.
            if (DataContext is TrInputBoxViewModel vm)
            {
                if (string.IsNullOrEmpty(vm.ChatTitle.Trim()))
                {
                    await TrMessageBoxWindow.ShowDialog(this, "请输入名称", true);
                    // Returning after the message keeps the dialog open for another attempt.
                    return;
                }
                vm.setNewTitle();
            }
            Close(true);
        }

        private void ButtonCancel_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
