using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using RalmeRo.Models;
using RalmeRo.Models.Api;
using RalmeRo.Models.Api.Member;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Entity;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Login;

internal partial class ChangePasswordViewModel : ViewModelBase
{
    private Window? _currWindow;

    private string _oldPassword = string.Empty;
    public string OldPassword
    {
        get => _oldPassword;
        set => SetAndRaise(ref _oldPassword, value);
    }

    private string _newPassword = string.Empty;
    public string NewPassword
    {
        get => _newPassword;
        set => SetAndRaise(ref _newPassword, value);
    }

    private string _repeatPassword = string.Empty;
    public string RepeatPassword
    {
        get => _repeatPassword;
        set => SetAndRaise(ref _repeatPassword, value);
    }

    private string _message = string.Empty;
    public string Message
    {
        get => _message;
        set => SetAndRaise(ref _message, value);
    }

    private bool _isSuccess;
    public bool IsSuccess
    {
        get => _isSuccess;
        set => SetAndRaise(ref _isSuccess, value);
    }

    public ChangePasswordViewModel(Window? currWin)
    {
        _currWindow = currWin;
    }

    /// <summary>
    /// 修改密码
    /// </summary>
    [RelayCommand]
    private async Task ChangePassword()
    {
        Message = string.Empty;
        IsSuccess = false;
        if (string.IsNullOrEmpty(OldPassword))
        {
            Message = "请输入原密码!";
            return;
        }
        if (!QiUtil.validPassword(NewPassword))
        {
            Message = "新密码格式不正确：6位及以上，必须包含字母和数字!";
            return;
        }
        if (NewPassword != RepeatPassword)
        {
            Message = "两次输入的新密码不一致!";
            return;
        }
        CurruserEntity? user = new Curruser().getActiveCurrUser();
        if (user == null)
        {
            Message = "登录已失效，请重新登录!";
            return;
        }

        ApiResponse response = await new MemberApi().changePassword(user.curruser_uid, user.curruser_token, OldPassword, NewPassword);
        IsSuccess = response.success;
        //记住密码时，记忆的密码随之更新
        RemindLoginInfo remind = new Curruser().getRemindInfo();
        if (response.success && remind.isremind) new Curruser().setRemindInfo(true, remind.username, NewPassword);
        Message = response.success ? "密码修改成功，下次登录请使用新密码!" : response.message;
    }

    [RelayCommand]
    private void Cancel()
    {
        _currWindow?.Close();
    }
}
