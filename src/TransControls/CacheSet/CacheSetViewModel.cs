using CommunityToolkit.Mvvm.Input;
using System;
using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.Trans;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.CacheSet;

/// <summary>
/// 本地缓存设置：对话缓存天数、翻译缓存天数，以及清空缓存
/// </summary>
public partial class CacheSetViewModel : ViewModelBase
{
    private CacheSetWindow? _currWindow;
    private MemberSet? _memberSet;
    private TransHelper? _transHelper;
    private string _uid;

    private decimal? _chatCacheDays;
    public decimal? ChatCacheDays
    {
        get => _chatCacheDays;
        set => SetAndRaise(ref _chatCacheDays, value);
    }

    private decimal? _transCacheDays;
    public decimal? TransCacheDays
    {
        get => _transCacheDays;
        set => SetAndRaise(ref _transCacheDays, value);
    }

    public CacheSetViewModel(CacheSetWindow? currWindow)
    {
        _currWindow = currWindow;
        _uid = new Curruser().getActiveCurrUser().curruser_uid;
        MemberSetEntity info = getMemberSet().getMembersetInfo(_uid);
        ChatCacheDays = info.memberset_cachedays;
        TransCacheDays = info.memberset_trcachedays;
    }

    private MemberSet getMemberSet() => _memberSet ??= new MemberSet();
    private TransHelper getTransHelper() => _transHelper ??= new TransHelper();

    private void showMessage(string msg)
    {
        if (_currWindow?.InfoMsgBar != null) _currWindow.InfoMsgBar.Message = msg;
    }

    [RelayCommand]
    private void ClearChatCache()
    {
        getTransHelper().clearChatLog(true);
        showMessage("对话缓存已清空");
    }

    [RelayCommand]
    private void ClearTransCache()
    {
        getTransHelper().clearChatCache(true);
        showMessage("翻译缓存已清空");
    }

    [RelayCommand]
    private void Cancel()
    {
        _currWindow?.Close();
    }

    /// <summary>
    /// 保存天数，并按新的天数清理过期缓存
    /// </summary>
    [RelayCommand]
    private void Ok()
    {
        MemberSetEntity info = getMemberSet().getMembersetInfo(_uid);
        info.memberset_cachedays = (int)(ChatCacheDays ?? 0);
        info.memberset_trcachedays = (int)(TransCacheDays ?? 0);
        if (getMemberSet().saveMembersetInfo(info))
        {
            getTransHelper().clearChatLog();
            getTransHelper().clearChatCache();
            showMessage("缓存设置已保存");
            _currWindow?.Close();
        }
        else
        {
            showMessage("保存失败，请重试");
        }
    }
}
