/*
 * Picks the first window at desktop start-up. It clears the stored session, then opens the main
 * window when an active user remains and the login window otherwise. One lazily created
 * ChatsetTaskService is shared across the app, and every main window built by buildMainWindow
 * starts that service's auto task once the window has opened.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.Data;
using RalmeRo.TransControls.Login;

namespace RalmeRo
{
    public partial class App : Application
    {
        private static ChatsetTaskService? _chatsetTaskService;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Only the classic desktop lifetime gets a start window; other lifetimes get none.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = buildStartWindow();
            }
            base.OnFrameworkInitializationCompleted();
        }

        public static ChatsetTaskService getChatsetTaskService()
        {
            return _chatsetTaskService ?? (_chatsetTaskService = new ChatsetTaskService());
        }

        /// <summary>
        /// 启动时清除上次遗留的会话，有效账号进入主窗口，否则进入登录窗口
        /// </summary>
        internal static Window buildStartWindow()
        {
            Curruser curruser = new Curruser();
            curruser.removeJson();
            if (curruser.getActiveCurrUser() != null)
            {
                return buildMainWindow();
            }
            return new LoginWindow();
        }

        /// <summary>
        /// 主窗口显示时启动统计任务
        /// </summary>
        internal static MainWindow buildMainWindow()
        {
            MainWindow mainWindow = new MainWindow();
            // Starting on Opened rather than here means the task does not run until the window is
            // shown.
            mainWindow.Opened += (_, _) => getChatsetTaskService().StartAutoTask();
            return mainWindow;
        }
    }
}
