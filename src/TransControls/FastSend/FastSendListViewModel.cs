/*
 * Backs a paged grid of quick-reply messages for the active user: loadData asks FastMessageHelper
 * for one page filtered by SearchKey, and reload also rebinds the view's "SendListGrid" to the new
 * rows. The add, edit, delete, import and paging commands all end in reload, or open an edit
 * dialog that is handed the list view. Selection is read straight from the grid, where id 0 means
 * nothing is selected. Every outcome is reported through a toast with a three-second auto-dismiss,
 * which can also be dismissed by clicking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;


using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;
using SukiUI.Controls;

using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.Models.FastMessage;
using RalmeRo.Utilities;
using RalmeRo.ViewModels;
using Avalonia.Media;
using Avalonia.Layout;

using SukiUI.Dialogs;
using SukiUI.Toasts;
using CommunityToolkit.Mvvm.Input;


namespace RalmeRo.TransControls.FastSend
{
    internal partial class FastSendListViewModel : ViewModelBase
    {
        /// <summary>
        /// Both helpers start null and are created on first use by the getters below, then reused
        /// for the life of the view model.
        /// </summary>
        private FastMessageHelper? _fastMessageHelper;
        private Curruser? _currUser;

        // 数据
        public ObservableCollection<FastMessageItemInfo> FastSendList { get; set; }


        private string _searchKey = string.Empty;
        /// <summary>
        /// Read only when loadData builds a request, so a new key has no effect until the next
        /// load, and the current page number is kept.
        /// </summary>
        public string SearchKey
        {
            get => _searchKey;
            set => this.SetAndRaise(ref _searchKey, value);
        }

        private int  _pageSize = 30;        // 页面大小
        private int  _countItems;           // 总行数
        /// <summary>
        /// Starts at 1 and is changed only by PrevEvent and NextEvent, which write the field
        /// directly, so bindings to CurrPage are not notified and CurrPageInfo carries the page
        /// text.
        /// </summary>
        private int  _currPage = 1;         // 当前页码
        private int  _totalPage = 1;        // 总页数

        public int TotalPage
        {
            get => _totalPage;
            set => this.SetAndRaise(ref _totalPage, value);
        }
        public int CurrPage
        {
            get => _currPage;
            set => this.SetAndRaise(ref _currPage, value);
        }

        private string _currPageInfo = "第 0 页 / 共 0 页 ";
        public string CurrPageInfo
        {
            get => _currPageInfo;
            set => this.SetAndRaise(ref _currPageInfo, value);
        }

        private FastSendListView _currView;
        // 定义模态框管理器
        private ISukiDialogManager? _dialogManager;
        private ISukiToastManager _toaManager;

        /// <summary>
        /// Loads the first page during construction, so FastSendList and the page info are filled
        /// before any command runs.
        /// </summary>
        public FastSendListViewModel(FastSendListView currView, ISukiDialogManager dialogManager, ISukiToastManager toaManager)
        {
            _currView = currView;
            _dialogManager = dialogManager;
            _toaManager = toaManager;
            loadData();
        }


        private void loadData()
        {
            FastMessageGridRequest info = new FastMessageGridRequest();
            // The active user's uid scopes the query, and the same uid is passed to import and
            // delete.
            info.message_uid = getCurrUser().getActiveCurrUser().curruser_uid;
            info.searchkey = SearchKey;
            info.pagesize = _pageSize;
            info.pageno = _currPage;
            FastMessageGridInfo gridInfo = getFastMessageHelper().getGridInfo(info);
            FastSendList = new ObservableCollection<FastMessageItemInfo>(gridInfo.items);
            // TotalPage is set before CurrPageInfo is built, so the text uses the new total: page
            // 2 with a returned total of 5 gives "第 2 页 / 共 5 页 ".
            TotalPage = gridInfo.totalpage;
            CurrPageInfo = "第 " + _currPage + " 页 / 共 " + _totalPage + " 页 ";
        }

        public void reload()
        {
            loadData();
            // The grid is looked up by name on each call, and if no control has that name the data
            // is still reloaded but nothing is rebound.
            var dataGrid = _currView.FindControl<DataGrid>("SendListGrid");
            if (dataGrid != null)
            {
                // Clears the source and then assigns the freshly built collection, because
                // replacing FastSendList alone would not reach the grid.
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = FastSendList;
            }
        }


        private FastMessageHelper getFastMessageHelper()
        {
            if (_fastMessageHelper == null) _fastMessageHelper = new FastMessageHelper();
            return _fastMessageHelper;
        }
        private Curruser getCurrUser()
        {
            if (_currUser == null) _currUser = new Curruser();
            return _currUser;
        }

        /// <summary>
        /// Returns the message_id of the selected row, or 0 when no row is selected. Callers treat
        /// only values above 0 as a selection. It assumes the named grid exists and that its items
        /// are FastMessageItemInfo.
        /// </summary>
        private long GetSelectItemId()
        {
            long selectID = 0;
            var currGrid = _currView.FindControl<DataGrid>("SendListGrid");
            var selectedItem = currGrid!.SelectedItem;
            if (selectedItem != null)
            {
                selectID = ((FastMessageItemInfo)selectedItem).message_id;
            }
            return selectID;
        }

        [RelayCommand]
        private void AddEvent()
        {
            var builder = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager!)
                .WithViewModel(dialog => new FastSendEditView(dialog, _toaManager, _currView, 0));
            builder.TryShow();
        }
        [RelayCommand]
        private void CloseEvent()
        {
            try
            {
                // Assumes the view sits inside a tab item whose parent is the TabControl. A
                // missing parent or a parent of another type throws and lands in the catch below.
                // A null grandparent is cast to null and skipped.
                TabControl tabcontrol = (TabControl)_currView.Parent.Parent;
                if (tabcontrol != null)
                {
                    // Removes the view's container, not the view itself, so the whole tab is
                    // closed.
                    tabcontrol.Items.Remove(_currView.Parent);
                }
            }
            catch (Exception ex)
            {
                RalmeRo.Models.QiLog.warn(ex, "退出失败");
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("退出失败.");
                toast.Queue();
            }
        }
        [RelayCommand]
        private void RefreshEvent()
        {
            // Goes through reload(), like LoadEvent, so the grid is rebound to the reloaded rows.
            reload();
            SukiToastBuilder toast = _toaManager.CreateToast()
                .OfType(NotificationType.Success)
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .Dismiss().ByClicking()
                .WithTitle("提示")
                .WithContent("重新加载完成");
            toast.Queue();
        }


        [RelayCommand]
        private void UpdateEvent()
        {
            long selectId = GetSelectItemId();
            // Without a selection no dialog opens and only a warning toast is shown.
            if (selectId > 0)
            {
                var builder = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager!)
                    .WithViewModel(dialog => new FastSendEditView(dialog, _toaManager, _currView, selectId));
                builder.TryShow();
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("未选中任何信息");
                toast.Queue();
            }
        }

        [RelayCommand]
        private void LoadEvent()
        {
            reload();
            SukiToastBuilder toast = _toaManager.CreateToast()
                .OfType(NotificationType.Success)
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .Dismiss().ByClicking()
                .WithTitle("提示")
                .WithContent("重新导入完成");
            toast.Queue();
        }
        public void loadExcelEvent(string excelFilePath)
        {
            // The path comes from the caller and is checked before the helper is called, so a
            // missing file produces its own message, separate from a failed import.
            if (File.Exists(excelFilePath))
            {
                string currUid = getCurrUser().getActiveCurrUser().curruser_uid;
                // loadExcel reports success as a bool, and the list reloads only when it succeeds.
                if (getFastMessageHelper().loadExcel(excelFilePath, currUid))
                {
                    reload();
                    SukiToastBuilder toast = _toaManager.CreateToast()
                        .OfType(NotificationType.Success)
                        .Dismiss().After(TimeSpan.FromSeconds(3))
                        .Dismiss().ByClicking()
                        .WithTitle("提示")
                        .WithContent("文件导入成功");
                    toast.Queue();
                }
                else
                {
                    SukiToastBuilder toast = _toaManager.CreateToast()
                        .OfType(NotificationType.Warning)
                        .Dismiss().After(TimeSpan.FromSeconds(3))
                        .Dismiss().ByClicking()
                        .WithTitle("提示")
                        .WithContent("导入失败，请检查Excel格式后重试");
                    toast.Queue();
                }
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("导入失败，文件不存在");
                toast.Queue();
            }
        }

        [RelayCommand]
        private void DelEvent()
        {
            long selectId = GetSelectItemId();
            if (selectId > 0)
            {
                // Deletion waits for the confirm button. The captured selectId is used inside the
                // callback, so the row deleted is the one selected when the dialog opened, even if
                // the grid selection changes meanwhile.
                var builder = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager!)
                    .WithTitle("提示")
                    .WithContent("确定要删除选中的信息吗。")
                    .WithActionButton("取消 ", dialog =>
                    {
                        // The cancel action does nothing, so the dialog just closes and the list
                        // is left as it was.
                        return;
                    }, true, "Discrete")
                    .WithActionButton("确定 ", dialog =>
                    {
                        // delInfo takes a list, but this path always sends exactly one id.
                        List<long> delList = new List<long>();
                        delList.Add(selectId);
                        string currUid = getCurrUser().getActiveCurrUser().curruser_uid;
                        if (getFastMessageHelper().delInfo(delList, currUid))
                        {
                            // Reloads the same page number. If that was the last row on the final
                            // page, the page may come back empty, because _currPage is not
                            // adjusted.
                            reload();
                            SukiToastBuilder toast = _toaManager.CreateToast()
                            .OfType(NotificationType.Success)
                            .Dismiss().After(TimeSpan.FromSeconds(3))
                            .Dismiss().ByClicking()
                            .WithTitle("提示")
                            .WithContent("删除成功");
                            toast.Queue();
                        }
                        else
                        {
                            SukiToastBuilder toast = _toaManager.CreateToast()
                                .OfType(NotificationType.Warning)
                                .Dismiss().After(TimeSpan.FromSeconds(3))
                                .Dismiss().ByClicking()
                                .WithTitle("提示")
                                .WithContent("删除失改，请重试");
                            toast.Queue();

                        }
                    }, true, "Flat")
                    .Dismiss().ByClickingBackground();
                builder.TryShow();
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("未选中任何信息");
                toast.Queue();
            }
        }
        [RelayCommand]
        void PrevEvent()
        {
            // Moving back from page 1 gives 0, which fails the check, so the page stays put and a
            // toast is shown instead.
            int newPage = _currPage - 1;
            if (newPage >= 1)
            {
                // The field is changed before reload because loadData reads _currPage when it
                // builds the request.
                _currPage = newPage;
                reload();
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("已到第一页");
                toast.Queue();
            }
        }
        [RelayCommand]
        void NextEvent()
        {
            int newPage = _currPage + 1;
            // Bounded by the total from the last load: on page 5 of 5 the new value 6 is rejected.
            // When the total is 0, moving forward from page 1 is rejected as well.
            if (newPage <= _totalPage)
            {
                _currPage = newPage;
                reload();
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("已到最后页");
                toast.Queue();
            }
        }
        [RelayCommand]
        void PageChange()
        {
            SukiToastBuilder toast = _toaManager.CreateToast()
                .OfType(NotificationType.Warning)
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .Dismiss().ByClicking()
                .WithTitle("提示")
                .WithContent("当前页：" + _currPage);
            toast.Queue();
        }
        [RelayCommand]
        void DownloadEvent()
        {
            // Hands a fixed address to UrlUtilities.OpenUrl and does not touch the list state.
            UrlUtilities.OpenUrl("https://downloads.example/t/%E5%BF%AB%E6%8D%B7%E5%9B%9E%E5%A4%8D%E4%B8%8A%E4%BC%A0%E6%A8%A1%E6%9D%BF.xlsx");
        }
        /// <summary>
        /// Does the same as UpdateEvent, but takes the id from the caller instead of the grid
        /// selection, so it works without selecting a row. An id of 0 or less is treated as nothing
        /// selected.
        /// </summary>
        public void UpdateInfoEvent(long id)
        {
            if (id >0)
            {
                var builder = SukiUI.Dialogs.FluentSukiDialogBuilder.CreateDialog(_dialogManager!)
                    .WithViewModel(dialog => new FastSendEditView(dialog, _toaManager, _currView, id));
                builder.TryShow();
            }
            else
            {
                SukiToastBuilder toast = _toaManager.CreateToast()
                    .OfType(NotificationType.Warning)
                    .Dismiss().After(TimeSpan.FromSeconds(3))
                    .Dismiss().ByClicking()
                    .WithTitle("提示")
                    .WithContent("未选中任何信息");
                toast.Queue();
            }
        }
    }
}
