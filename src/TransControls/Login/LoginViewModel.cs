using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using RalmeRo.Models;
using RalmeRo.Models.Api.Member;
using RalmeRo.Models.Data;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Login;

internal partial class LoginViewModel : ViewModelBase
{
    private Window? _currWindow;
    private Curruser? _currUser;

    private string _userName = string.Empty;
    public string UserName
    {
        get => _userName;
        set => SetAndRaise(ref _userName, value);
    }

    private string _password = string.Empty;
    public string Password
    {
        get => _password;
        set => SetAndRaise(ref _password, value);
    }

    private bool _isRemind;
    public bool IsRemind
    {
        get => _isRemind;
        set => SetAndRaise(ref _isRemind, value);
    }

    private string _message = string.Empty;
    public string Message
    {
        get => _message;
        set => SetAndRaise(ref _message, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetAndRaise(ref _isBusy, value);
    }

    public LoginViewModel(Window? currWin)
    {
        _currWindow = currWin;
        //读取记忆的账号与密码
        RemindLoginInfo info = getCurruser().getRemindInfo();
        UserName = info.username ?? string.Empty;
        IsRemind = info.isremind;
        Password = info.isremind ? info.password ?? string.Empty : string.Empty;
    }

    private Curruser getCurruser()
    {
        return _currUser ?? (_currUser = new Curruser());
    }

    /// <summary>
    /// 登录，成功后保存账号并打开主窗口
    /// </summary>
    [RelayCommand]
    private async Task Login()
    {
        Message = string.Empty;
        if (string.IsNullOrWhiteSpace(UserName))
        {
            Message = "请输入账号!";
            return;
        }
        if (!QiUtil.validUserName(UserName))
        {
            Message = "账号格式不正确：4-16个字符，以字母开头，支持字母、数字或下划线!";
            return;
        }
        if (string.IsNullOrEmpty(Password))
        {
            Message = "请输入密码!";
            return;
        }
        if (!QiUtil.validPassword(Password))
        {
            Message = "密码格式不正确：6位及以上，必须包含字母和数字!";
            return;
        }

        IsBusy = true;
        MemberLoginResponse login = await new MemberApi().memberLogin(UserName, Password);
        IsBusy = false;
        if (!login.success)
        {
            Message = login.message;
            return;
        }

        getCurruser().setRemindInfo(IsRemind, UserName, Password);
        getCurruser().saveLoginUser(login);
        if (_currWindow != null)
        {
            App.buildMainWindow().Show();
            _currWindow.Close();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _currWindow?.Close();
    }
}
