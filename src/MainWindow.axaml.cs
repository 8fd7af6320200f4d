/*
 * Sets up the main window by binding a MainWindowViewModel, passing window closing to that view
 * model, and filling the side menu's chat pages when the window first opens. On opening it shows a
 * start message and walks menu items 1 to 9. It makes each one visible, selects those whose
 * numeric tag has group chat settings, and awaits each page's chat-tab build in turn. It then
 * selects item 1.
 */
using Avalonia.Controls;
using System;
using RalmeRo.ViewModels;
using Avalonia.Interactivity;
using System.Linq;
using Avalonia.VisualTree;

namespace RalmeRo
{
    public partial class MainWindow : SukiUI.Controls.SukiWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model is given the window itself, so it can act back on it.
            this.DataContext = new MainWindowViewModel(this);
            this.Closing += OnClosing;
            this.Opened += Window_Opened;
        }

        private void OnClosing(object? sender, WindowClosingEventArgs e)
        {
            // Closing is always cancelled here, and closeMainWindow decides whether the window
            // really goes away.
            e.Cancel = true;

            //联动封闭
            if (this.DataContext is MainWindowViewModel mainWindowViewModel)
            {
                mainWindowViewModel.closeMainWindow();
            }
        } 

        T? FindHostControl<T>(Control parent) where T : Control
        {
            // Only the exact runtime type matches, so subclasses of T are not found; the search is
            // depth-first and returns the first hit or null.
            if (parent.GetType() == typeof(T))
                return (T)parent;

            foreach (var child in parent.GetVisualChildren().OfType<Control>())
            {
                var result = FindHostControl<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        private async void Window_Opened(object? sender, System.EventArgs e)
        {

               if (this.DataContext is MainWindowViewModel viewModel)
               {
                viewModel.showStartInfo("系统正在初始化,请稍候...",10);
               }
            

            RalmeRo.Models.ChatSet.ChatSetHelper chatSetHelper = new RalmeRo.Models.ChatSet.ChatSetHelper();
            //初始化聊天室信息
            for (int i = 1; i <= 9; i++)
            {
                //按标签页初始化，并需初始化聊天室
                SukiUI.Controls.SukiSideMenuItem? sideMenuItem = this.QuaretiaLeftMenu.Items[i] as SukiUI.Controls.SukiSideMenuItem;
                if (sideMenuItem != null)
                {

                    sideMenuItem.IsVisible = true;

                    // The menu needs at least ten items for this indexing, and each tag must hold
                    // a number, since long.Parse throws otherwise.
                    long nTag = long.Parse(sideMenuItem.Tag!.ToString()!);
                    if (chatSetHelper.getGroupChatsetNums(nTag) > 0)
                    {
                        // A later item with settings replaces an earlier selection; the final step
                        // resets it regardless.
                        this.QuaretiaLeftMenu.SelectedItem = sideMenuItem;
                    }

                    RalmeRo.TransControls.Chat.ChatGroupView? chatGroupView = sideMenuItem.PageContent as RalmeRo.TransControls.Chat.ChatGroupView;
                    if (chatGroupView != null)
                    {
                        RalmeRo.TransControls.Chat.ChatGroupViewModel? chatGroupViewModel = chatGroupView.DataContext as RalmeRo.TransControls.Chat.ChatGroupViewModel;

                        if (chatGroupViewModel != null)
                        {
                            // Awaited inside the loop, so each page finishes building before the
                            // next menu item is handled.
                            await chatGroupViewModel.BuildChatTabs();
                        }
                    }
                }
            }

            this.QuaretiaLeftMenu.SelectedItem = this.QuaretiaLeftMenu.Items[1];
        }
    }
}
