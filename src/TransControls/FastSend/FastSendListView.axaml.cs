/*
 * Code-behind for a list view that forwards user actions to its view model: a double-tapped grid
 * row sends the selected message id, a picked Excel file sends its local path, and Enter in a text
 * box triggers a reload. Each handler acts only when DataContext is a FastSendListViewModel.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using RalmeRo.Models.FastMessage;

namespace RalmeRo.TransControls.FastSend;

public partial class FastSendListView : UserControl
{
    public FastSendListView(ISukiDialogManager DiaManager, ISukiToastManager ToaManager)
    {
        this.InitializeComponent();
        // Only this constructor creates the view model, passing itself and the dialog and toast
        // managers.
        this.DataContext = new FastSendListViewModel(this, DiaManager, ToaManager);
    }

    /// <summary>
    /// Leaves DataContext unset, so the handlers below do nothing until one is assigned.
    /// </summary>
    public FastSendListView()
    {
        this.InitializeComponent();
    }

    private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // The tag holds a one-based row number, so index 0 is shown as 1.
        e.Row.Tag = e.Row.Index + 1;
    }

    private void DataGridRow_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // The grid's current selection, not the tapped position, decides which message id is sent.
        if (sender is DataGrid dataGrid && dataGrid.SelectedItem is FastMessageItemInfo info)
        {
            long id = info.message_id;
            if (this.DataContext is FastSendListViewModel vm)
            {
                vm.UpdateInfoEvent(id);
            }
        }
    }

    private async void OpenFileButton_Clicked(object sender, RoutedEventArgs args)
    {
        var topLevel = TopLevel.GetTopLevel(this);

        // 定义Excel文件类型
        var excelFileType = new FilePickerFileType("All Excel")
        {
            Patterns = new[] { "*.xlsx", "*.xls" }
        };

        // 选择文件
        var result = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "上传文件",
            FileTypeFilter = new[] { excelFileType },
            AllowMultiple = false
        });
        //打开文件
        if (result.Count >= 1)
        {
            // AllowMultiple is false, so only the first entry is used.
            var selectedFile = result[0];
            string excelFilePath = selectedFile.TryGetLocalPath();
            if (this.DataContext is FastSendListViewModel vm)
            {
                vm.loadExcelEvent(excelFilePath);
            }
        }
    }

    private void OnTextBoxKeyDown(object sender, Avalonia.Input.KeyEventArgs e)
    {
        // 判断是否按下 Enter 键
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            if (this.DataContext is FastSendListViewModel vm)
            {
                // Any key other than Enter is ignored.
                vm.reload();
            }
        }
    }
}
