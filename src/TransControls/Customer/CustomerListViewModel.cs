/*
 * Shows the active user's customer records one page at a time and keeps the page counters in step
 * with the rows. Both constructors set up the search for that user and load a page at once. Every
 * later command reloads through loadData, and some go through reload, which also rebinds the
 * CustomerListGrid DataGrid. The selected row is read straight from that grid. Dialogs and toasts
 * go through optional SukiUI managers, so with the single-argument constructor they are skipped.
 * Export gets a save path from the hosting SukiWindow and passes it to CommentHelper.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Microsoft.VisualBasic;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using RalmeRo.Models;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Data;

namespace RalmeRo.TransControls.Customer
{
    public partial class CustomerListViewModel : ViewModels.ViewModelBase
    {

        /// <summary>
        /// Created on first use by getCommentHelper, so read it only through that method.
        /// </summary>
        private CommentHelper _commentHelper;

        /// <summary>
        /// Created on first use by getCurrUser; it gives the active user's uid that scopes searches
        /// and exports.
        /// </summary>
        private Curruser _currUser;

        /// <summary>
        /// 搜索信息
        /// </summary>
        private CommentSearchInfo _searchInfo = new CommentSearchInfo();

        /// <summary>
        /// 搜索关键词
        /// </summary>
        [ObservableProperty] private string _searchKey = string.Empty;

        /// <summary>
        /// 单页显示记录数
        /// </summary>
        [ObservableProperty] private int _pageSize = 30;

        /// <summary>
        /// 当前页码
        /// </summary>
        [ObservableProperty] private int _currPage = 1;

        /// <summary>
        /// 总共页码
        /// </summary>
        [ObservableProperty] private int _totalPage = 1;

        /// <summary>
        /// 信息记录数
        /// </summary>
        [ObservableProperty] private int _countItems = 0;

        /// <summary>
        /// 页码显示信息
        /// </summary>
        [ObservableProperty] private string _currPageInfo = " 第 0 页 / 共 0 页 ";


        /// <summary>
        /// The view is used to find CustomerListGrid, to walk up to the hosting tab, and to find
        /// the SukiWindow for the file picker.
        /// </summary>
        private CustomerListView? _currView;

        /// <summary>
        /// 对话框管理
        /// </summary>
        private ISukiDialogManager? _dialogManager;

        /// <summary>
        /// Null when the single-argument constructor is used; every toast call uses ?. and so shows
        /// nothing in that case.
        /// </summary>
        private ISukiToastManager? _toaManager;


        /// <summary>
        /// Replaced with a new collection on each load, not cleared and refilled.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CommentSearchItem>? _customerList;

        /// <summary>
        /// Leaves the dialog and toast managers null, so edit, delete and every notice do nothing
        /// visible with this constructor.
        /// </summary>
        public CustomerListViewModel(CustomerListView currView)
        {
            _currView = currView;
            // The search is limited to the active user's uid; isAll is set just after, and
            // loadData fills in the remaining fields.
            _searchInfo.uId = getCurrUser().getActiveCurrUser().curruser_uid;
            _searchInfo.isAll = true;
            loadData();
        }

        public CustomerListViewModel(CustomerListView currView, ISukiDialogManager dialogManager, ISukiToastManager toaManager)
        {
            _dialogManager = dialogManager;
            _toaManager = toaManager;
            _currView = currView;
            _searchInfo.uId = getCurrUser().getActiveCurrUser().curruser_uid;
            _searchInfo.isAll = true;
            loadData();
        }

        /// <summary>
        /// Builds the request from the current CurrPage and SearchKey, fetches one page, and
        /// replaces the rows and counters.
        /// </summary>
        private void loadData()
        {
            // The page size is fixed at 30 here, so changing the PageSize property has no effect
            // on the query.
            _searchInfo.pageSize = 30;
            _searchInfo.currPage = CurrPage;
            _searchInfo.searchKey = SearchKey;
            CommentSearchResult searchResult = getCommentHelper().getSearchResult(_searchInfo);
            CustomerList = new ObservableCollection<CommentSearchItem>(searchResult.items);
            // CurrPage is taken back from the result, so whatever page the helper returns becomes
            // the current page.
            CurrPage = searchResult.currPage;
            TotalPage = searchResult.countPage;
            CurrPageInfo = string.Format(" 第 {0} 页 / 共 {1} 页 ", CurrPage, TotalPage);
        }

        /// <summary>
        /// Sets ItemsSource to null before assigning it again, so the grid lets go of the old list
        /// and binds to the new collection.
        /// </summary>
        public void reload()
        {
            loadData();
            var dataGrid = _currView?.FindControl<DataGrid>("CustomerListGrid");
            if (dataGrid != null)
            {
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = CustomerList;
            }
        }

        private CommentHelper getCommentHelper()
        {
            // Same lazy pattern as getCurrUser: the helper is built on the first call and reused
            // after that.
            return _commentHelper ?? (_commentHelper = new CommentHelper());
        }

        private Curruser getCurrUser()
        {
            return _currUser ?? (_currUser = new Curruser());
        }

        /// <summary>
        /// 读取选中的记录信息
        /// </summary>
        /// <returns></returns>
        private long GetSelectItemId()
        {
            // 0 means nothing is selected; callers only act when the id is greater than 0.
            long selectId = 0;
            var selectItems = _currView?.FindControl<DataGrid>("CustomerListGrid").SelectedItem;
            if (selectItems != null)
            {
                // comment_id is held as a string; long.Parse throws if it is not a whole number.
                selectId = long.Parse(((CommentSearchItem)selectItems).comment_id);
            }
            return selectId;
        }



        /// <summary>
        /// 关闭当前页
        /// </summary>
        [RelayCommand]
        private void CloseEvent()
        {
            try
            {
                // Assumes the view sits in a tab item whose parent is a TabControl; a different
                // layout throws, and the catch below turns that into a warning toast.
                TabControl? hostTabControl = (TabControl?)_currView.Parent.Parent;
                if (hostTabControl != null)
                {
                    // Removing the view's parent (the tab item) closes the tab.
                    hostTabControl.Items.Remove(_currView.Parent);
                }
            }
            catch (Exception ex) {
                QiLog.warn(ex, "退出失败");
                _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("退出失败.").Queue();
            }
        }


        /// <summary>
        /// 刷新当前列表
        /// </summary>
        [RelayCommand]
        private void RefreshEvent()
        {
            // Unlike LoadEvent, this calls loadData without rebinding the grid, so it relies on
            // the CustomerList property change alone to update the view.
            loadData();
            _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Information)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("重新加载完成")
                .Queue();
        }

        /// <summary>
        /// 编辑数据
        /// </summary>
        [RelayCommand]
        private void UpdateEvent()
        {
            // Opens the edit dialog only when a row is selected; otherwise it shows a warning.
            long selectId = GetSelectItemId();
            if (selectId > 0)
            {
                _dialogManager?.CreateDialog()
                        .WithViewModel(dialog => new CustomerEditView(dialog, _toaManager, _currView, selectId))
                        .TryShow();
            }
            else
            {
                _toaManager?.CreateToast()
                    .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                    .WithTitle("提示")
                    .Dismiss().ByClicking()
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .WithContent("未选中任何信息")
                    .Queue();
            }
        }

        /// <summary>
        /// 载入最新数据
        /// </summary>
        [RelayCommand]
        private void LoadEvent()
        {
            reload();
            _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Information)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("重新导入完成")
                .Queue();
        }



        /// <summary>
        /// Asks for confirmation first; the delete runs only from the confirm button, and clicking
        /// the background or Cancel closes the dialog without deleting.
        /// </summary>
        [RelayCommand]
        private void DelEvent()
        {
            long selectId = GetSelectItemId();
            if (selectId > 0)
            {
                _dialogManager?.CreateDialog()
                    .WithTitle("提示")
                    .WithContent("确定要删除选中的信息吗。")
                    .WithActionButton("取消 ", dialog =>
                    {
                    }, true, "Discrete")
                    .WithActionButton("确定 ", _ =>
                    {
                        // delComments takes a list; here it holds only the one selected id.
                        List<long> delIds = new List<long>();
                        delIds.Add(selectId);
                        var uId = getCurrUser().getActiveCurrUser().curruser_uid;
                        // On success the list is reloaded and rebound so the deleted row
                        // disappears; on failure the rows stay as they are.
                        if (getCommentHelper().delComments(delIds))
                        {
                            reload();
                            _toaManager?.CreateToast()
                                .OfType(Avalonia.Controls.Notifications.NotificationType.Information)
                                .WithTitle("提示")
                                .Dismiss().ByClicking()
                                .Dismiss().After(TimeSpan.FromSeconds(3))
                                .WithContent("删除成功")
                                .Queue();
                        }
                        else
                        {
                            _toaManager?.CreateToast()
                                .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                                .WithTitle("提示")
                                .Dismiss().ByClicking()
                                .Dismiss().After(TimeSpan.FromSeconds(3))
                                .WithContent("删除失改，请重试")
                                .Queue();
                        }

                    }, true, "Flat")
                    .Dismiss().ByClickingBackground()
                    .TryShow();
            }
            else
            {
                _toaManager?.CreateToast()
                    .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                    .WithTitle("提示")
                    .Dismiss().ByClicking()
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .WithContent("未选中任何信息")
                    .Queue();
            }
        }

        /// <summary>
        /// Moves back one page only if the result is still at least 1. For example, CurrPage 3
        /// gives 2 and reloads, while CurrPage 1 gives 0 and shows the first-page notice.
        /// </summary>
        [RelayCommand]
        private void PrevEvent()
        {
            int prevPage = CurrPage - 1;
            if (prevPage >= 1)
            {
                CurrPage = prevPage;
                reload();
            }
            else
            {
                _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("已到第一页")
                .Queue();
            }
        }


        /// <summary>
        /// Moves forward only up to TotalPage from the last load. For example, TotalPage 5 and
        /// CurrPage 5 give 6, which exceeds it, so the last-page notice is shown instead.
        /// </summary>
        [RelayCommand]
        private void NextEvent()
        {
            int nextPage = CurrPage + 1;
            if (nextPage <= TotalPage)
            {
                CurrPage = nextPage;
                reload();
            }
            else
            {
                _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("已到最后页")
                .Queue();
            }
        }

        /// <summary>
        /// Only shows the current page number in a toast; it does not load any data.
        /// </summary>
        [RelayCommand]
        private void PageChange()
        {
            _toaManager?.CreateToast()
                .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                .WithTitle("提示")
                .Dismiss().ByClicking()
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .WithContent("当前页：" + _currPage)
                .Queue();
        }

        /// <summary>
        /// Public form of UpdateEvent for callers that already have the record id instead of a grid
        /// selection; an id of 0 or less gets the same no-selection warning.
        /// </summary>
        public void UpdateInfoEvent(long id)
        {
            if (id > 0)
            {
                _dialogManager?.CreateDialog()
                        .WithViewModel(dialog => new CustomerEditView(dialog, _toaManager, _currView, id))
                        .TryShow();
            }
            else
            {

                _toaManager?.CreateToast()
                    .OfType(Avalonia.Controls.Notifications.NotificationType.Warning)
                    .WithTitle("提示")
                    .Dismiss().ByClicking()
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .WithContent("未选中任何信息")
                    .Queue();
            }
        }

        [RelayCommand]
        private async Task ExportEvent()
        {
            // The export uses the active user's uid with isAll, with no page or keyword, so it is
            // not limited to the page on screen.
            CommentExportInfo exportInfo = new CommentExportInfo();
            var uId = getCurrUser().getActiveCurrUser().curruser_uid;
            exportInfo.uId = uId;
            exportInfo.isAll = true;
            var saveFileDialog = new Avalonia.Platform.Storage.FilePickerSaveOptions()
            {
                Title = "另存为...",
                SuggestedFileName = "客户信息.xlsx", // 建议的文件名
                DefaultExtension = ".xlsx", // 默认扩展名
            };
            // The storage provider is taken from the enclosing SukiWindow. If the view is not
            // hosted in one, topLevel is null and the next line throws.
            var topLevel = Avalonia.VisualTree.VisualExtensions.FindAncestorOfType<SukiUI.Controls.SukiWindow>(_currView);
            var file = await topLevel.StorageProvider.SaveFilePickerAsync(saveFileDialog);
            // The picker gives null when the user cancels, and then nothing is exported.
            if (file != null)
            {
                // TryGetLocalPath can return null when the picked file has no local path; that
                // null is passed straight on to exportExcel.
                string? fileName = file.TryGetLocalPath();
                getCommentHelper().exportExcel(exportInfo, fileName);
            }
        }
    }
}
