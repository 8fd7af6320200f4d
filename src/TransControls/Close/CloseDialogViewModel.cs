using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.Input;
using System;
using RalmeRo.Models.SingBox;

namespace RalmeRo.TransControls.Close
{
    internal class CloseDialogViewModel
    {

        private Window? _currWindow;


        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        public CloseDialogViewModel(Window currWin)
        {
            _currWindow = currWin;
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecuteOkCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        private void ExecuteOkCommand()
        {
            //退出程序前关闭全部SingBox实例
            SingBoxService.CleanAllSingBox();
            App.getChatsetTaskService().Stop();
            _currWindow?.Close();
            // Environment.Exit ends the process right away, including any other windows and
            // background threads, so the statistics post of the dialog's Closed is waited for first.
            (_currWindow as CloseDialogWindow)?.CountTask?.Wait();
            Environment.Exit(0);
        }

        private bool CanExecuteOkCommand() { return true; }

        /// <summary>
        /// 取消退出
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Cancelling closes only this dialog and leaves the application running.
            _currWindow?.Close();
        }
        private bool CanExecuteCancelCommand() { return true; }

    }
}
