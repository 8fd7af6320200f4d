using Avalonia.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using RalmeRo.Models.Comment;

namespace RalmeRo.TransControls.Customer;

/// <summary>
/// 客户（备注）管理列表
/// </summary>
public partial class CustomerListView : UserControl
{
    public CustomerListView(ISukiDialogManager dialogManager, ISukiToastManager toastManager)
    {
        InitializeComponent();
        this.DataContext = new CustomerListViewModel(this, dialogManager, toastManager);
    }

    private void DataGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
    {
        e.Row.Tag = e.Row.Index + 1;
    }

    private void DataGridRow_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        if (sender is DataGrid dataGrid && dataGrid.SelectedItem is CommentSearchItem item
            && this.DataContext is CustomerListViewModel vm && long.TryParse(item.comment_id, out long id))
        {
            vm.UpdateInfoEvent(id);
        }
    }

    private void OnTextBoxKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key == Avalonia.Input.Key.Enter && this.DataContext is CustomerListViewModel vm)
        {
            vm.reload();
        }
    }
}
