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
        long _chatId = 0;
        [ObservableProperty]
        bool _isShowCancel = true;  
        [ObservableProperty]
        private string _chatTitle = string.Empty;
        public TrInputBoxViewModel(long chatId,bool isShowCancel=true)
        {
            _chatId = chatId;
            ChatSetHelper helper = new ChatSetHelper();
            // Fields are assigned directly during construction, so no property change
            // notifications are raised.
            _chatTitle = helper.getChatSetTitle(chatId);
            _isShowCancel = isShowCancel;   
        }     
        /// <summary>
        /// Surrounding whitespace is trimmed and an empty or blank title is ignored, so the stored
        /// title is never cleared from here.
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
