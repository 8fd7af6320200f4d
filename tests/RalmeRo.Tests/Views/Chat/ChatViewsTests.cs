/*
 * Exercises the group page, the chat page and the chat windows on the headless Avalonia platform
 * with the shared ModelsFixture. The fixture is reset in the constructor. groupWithChats then
 * builds the first stored group's ChatGroupView inside a shown window and adds chats through
 * ChatAddViewModel, so tabs, database rows and view models appear as they would from the add
 * dialog. Tests reach each chat's ChatViewModel through its tab's ChatView. They check what the
 * views display, what ChatSetHelper stored and which requests the fixture recorded. Many steps
 * call Dispatcher.UIThread.RunJobs so queued UI work has run before anything is checked.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.ChatViewUtil;
using RalmeRo.Models.Data;
using RalmeRo.ViewModels;
using RalmeRo.Tests.Models;
using RalmeRo.TransControls.Chat;
using RalmeRo.TransControls.Message;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;
using BadgeControl = RalmeRo.TransControls.Badge.Badge;

namespace RalmeRo.Tests.Views.Chat
{
    /// <summary>
    /// The group page, the chat page and the chat windows doing their jobs through their view models.
    /// </summary>
    [Collection("Models")]
    public class ChatViewsTests
    {
        /// <summary>
        /// One menu item shared by every group page a test builds; its Badge header receives the
        /// total of the tab badges.
        /// </summary>
        private readonly SukiSideMenuItem _menuItem = new() { Header = new BadgeControl { Title = "分组_01" } };

        private readonly ModelsFixture _fixture;

        /// <summary>
        /// xUnit creates a new instance for each test, so Reset runs before every test and each one
        /// starts from the fixture's base data.
        /// </summary>
        public ChatViewsTests(ModelsFixture f) { _fixture = f; f.Reset(); }

        /// <summary>The first group's page, shown in a window, with the given number of WhatsApp chats added through the add dialog.</summary>
        private async Task<ChatGroupViewModel> groupWithChats(int num)
        {
            // Uses the first group listed; its id is stored as a string and parsed to long for the
            // view.
            var group = new ChatSetHelper().getChatsetGroupList().items[0];
            var view = new ChatGroupView(long.Parse(group.chatsetgroup_id), group.chatsetgroup_title, _menuItem,
                new SukiToastManager(), new SukiDialogManager(), null);
            // The view is shown in a window so its controls exist and can be found by name later.
            new Window { Content = view }.Show();
            var groupVm = (ChatGroupViewModel)view.DataContext!;
            // With 0 the group stays empty, which the add-dialog test relies on.
            if (num > 0)
            {
                // ChatType and AddNum are set as the add dialog would set them; with 2 the tabs
                // come out as WhatsApp_001 and WhatsApp_002.
                var addVm = new ChatAddViewModel(null, groupVm) { ChatType = "whatsapp", AddNum = num };
                await addVm.SaveChat();
            }
            // Flushes queued UI work so the new tabs are in place before the view model is
            // returned.
            Dispatcher.UIThread.RunJobs();
            return groupVm;
        }

        /// <summary>
        /// Each tab holds a ChatView whose DataContext is that chat's view model.
        /// </summary>
        private static ChatViewModel chatVm(TabItem tab) => (ChatViewModel)((ChatView)tab.Content!).DataContext!;

        /// <summary>
        /// Tab headers are Badge controls, and Title is the chat's shown name.
        /// </summary>
        private static string tabTitle(TabItem tab) => ((BadgeControl)tab.Header!).Title;

        [AvaloniaFact]
        public async Task MainWindow_ShowsOneMenuItemPerChatGroup()
        {
            var window = new MainWindow();
            // Skip(1) leaves out the first menu item so only group items are counted; the test
            // expects nine, one per stored group.
            var groupItems = window.QuaretiaLeftMenu.Items.OfType<SukiSideMenuItem>().Skip(1).ToList();
            Assert.Equal(9, groupItems.Count);
            Assert.All(groupItems, item => Assert.IsType<ChatGroupView>(item.PageContent));
            // Each item's Tag holds its group id, in the same order as the stored group list.
            Assert.Equal(new ChatSetHelper().getChatsetGroupList().items.Select(g => long.Parse(g.chatsetgroup_id)), groupItems.Select(i => (long)i.Tag!));
        }

        [AvaloniaFact]
        public void ReLogin_SignsOutAndReallyClosesTheMainWindow()
        {
            var window = new MainWindow();
            window.Show();
            // Closing the shown main window normally leaves it visible.
            window.Close();
            Assert.True(window.IsVisible);

            ((MainWindowViewModel)window.DataContext!).ReLoginCommand.Execute(null);
            // ReLogin's work runs once queued jobs are flushed; after that the window is hidden
            // and no account is active.
            Dispatcher.UIThread.RunJobs();
            Assert.False(window.IsVisible);
            Assert.Null(new Curruser().getActiveCurrUser());
        }

        [AvaloniaFact]
        public async Task AddingTwoChats_GivesTwoTabs()
        {
            var groupVm = await groupWithChats(2);
            var tabs = groupVm.getChatTabs().ToList();
            Assert.Equal(2, tabs.Count);
            // Titles are numbered with three digits, starting at 001.
            Assert.Equal(new[] { "WhatsApp_001", "WhatsApp_002" }, tabs.Select(tabTitle));
            Assert.False(groupVm.IsEmptyGroup);
        }

        [AvaloniaFact]
        public async Task AddDialog_RefusesMissingChatTypeAndEmptyName()
        {
            // A group with no chats, then the dialog's view model used with nothing filled in.
            var groupVm = await groupWithChats(0);
            var addVm = new ChatAddViewModel(null, groupVm);
            // SaveChat without a chat type is refused first; SaveWeb then refuses the missing
            // name.
            await addVm.SaveChat();
            Assert.Equal("请选择聊天工具", addVm.ErrorMessage);
            await addVm.SaveWeb();
            Assert.Equal("请输入名称", addVm.ErrorMessage);
            // Neither refusal stored a row for the group.
            Assert.Equal(0, new ChatSetHelper().getGroupChatsetNums(groupVm.GroupId));
        }

        [AvaloniaFact]
        public async Task SavedChatSettings_ShowInTheStatusLine()
        {
            var groupVm = await groupWithChats(1);
            var tab = groupVm.getChatTabs().Single();
            var vm = chatVm(tab);
            var view = (ChatView)tab.Content!;

            // Each setting is changed on its property and then applied through its command, as the
            // page's toggles and proxy form would do.
            vm.IsGroupTransOpen = true;
            vm.GoupOpenChangeEventCommand.Execute(true);
            vm.IsTransOpen = false;
            vm.TransOpenChangeEventCommand.Execute(null);
            vm.IsProxy = true;
            vm.ProxyHost = "127.0.0.1";
            vm.ProxyPort = "3128";
            vm.SaveProxyEventCommand.Execute(true);
            // Flushes the UI so the status-line TextBlocks show the new values.
            Dispatcher.UIThread.RunJobs();

            Assert.Equal("群组：开", view.FindControl<TextBlock>("BottomGroupText")!.Text);
            Assert.Equal("翻译:关", view.FindControl<TextBlock>("BottomTransText")!.Text);
            Assert.Equal("代理:开", view.FindControl<TextBlock>("BottomProxyText")!.Text);
            // The stored flags must match: group translation on, translation off, proxy on.
            var saved = new ChatSetHelper().getChatSetInfo(vm.ChatId).info;
            Assert.True(saved.chatset_isgrouptrans && !saved.chatset_isopen && saved.chatset_isproxy);
        }

        [AvaloniaFact]
        public async Task OpenedChat_TranslatesThroughItsCallbackWithItsSavedAccount()
        {
            var vm = chatVm((await groupWithChats(1)).getChatTabs().Single());
            // Asks the chat's callback object for a translation, as the page's script would.
            string text = await new ChatCallbackFunc(vm.ChatId, vm).getTransMessage("good morning my friend", 2);

            // The fixture answers with the text prefixed by the chat's target language in angle
            // brackets.
            Assert.Equal($"<{vm.getTargetLang()}>good morning my friend", text);
            // The last trans/action request must name acc1, the account saved for this chat.
            var call = _fixture.Calls.Last(c => c.path == "trans/action").body;
            Assert.Equal("acc1", (string?)call["accountId"]);
        }

        [AvaloniaFact]
        public async Task ChatWithSavedAccount_OpensWhileTheServerCannotBeReached()
        {
            var groupVm = await groupWithChats(1);
            string chatId = chatVm(groupVm.getChatTabs().Single()).ChatId;
            // Nothing listens on loopback port 1, so every API call from here fails to connect.
            File.WriteAllText(Path.Combine(QiUtil.getAppRootPath(), "line.json"), "{\"webApiUrl\":\"http://127.0.0.1:1/\"}");
            // A new ChatView for the same chat must still find its account from saved data.
            var view = new ChatView(groupVm.GroupId, chatId, new SukiToastManager(), groupVm);
            Assert.Equal("acc1", ((ChatViewModel)view.DataContext!).AccountId);
        }

        [AvaloniaFact]
        public async Task PageOfAnotherAccount_TakesItsLanguagesWhileTheServerCannotBeReached()
        {
            var vm = chatVm((await groupWithChats(1)).getChatTabs().Single());
            // Saves a page language record for peer-1 under account acc2 with target ja, before
            // the server is cut off.
            new ChatPageHelper().saveChatPageInfo(new ChatPageLangInfo { uid = ModelsFixture.Uid, chatid = vm.ChatId, pageid = "peer-1", platform = "DEE", accountid = "acc2", selflang = "zh", targetlang = "ja" }, true);
            File.WriteAllText(Path.Combine(QiUtil.getAppRootPath(), "line.json"), "{\"webApiUrl\":\"http://127.0.0.1:1/\"}");
            // Switching to peer-1 takes its saved languages, so the target becomes ja without the
            // server.
            vm.setPageId("peer-1");
            Assert.Equal(("peer-1", "ja"), (vm.getPageId(), vm.getTargetLang()));
        }

        [AvaloniaFact]
        public async Task AnotherAccount_ShowsItsLanguagesInTheLanguageCombos()
        {
            var view = (ChatView)(await groupWithChats(1)).getChatTabs().Single().Content!;
            var vm = (ChatViewModel)view.DataContext!;
            // The language combo is found by its ItemsSource being the view model's
            // ComboLangItems.
            var langCombo = view.GetLogicalDescendants().OfType<ComboBox>().First(c => ReferenceEquals(c.ItemsSource, vm.ComboLangItems));
            langCombo.IsDropDownOpen = true;
            Dispatcher.UIThread.RunJobs();
            langCombo.IsDropDownOpen = false;

            // A second platform option for acc2 lets the platform combo switch accounts.
            vm.PlatformItems.Add(new ComboOption { Value = "acc2", Text = "DeepL" });
            view.FindControl<ComboBox>("PlatformCombo")!.SelectedIndex = 1;
            // Selecting acc2 makes the view model load that account's languages; settle waits
            // until the list holds one entry.
            await settle(() => vm.ComboLangItems.Count == 1);
            langCombo.IsDropDownOpen = true;
            Dispatcher.UIThread.RunJobs();
            // Only "ja" is listed, the language saved for acc2.
            Assert.Equal(new[] { "ja" }, langCombo.GetRealizedContainers().Select(c => ((ComboOption)c.DataContext!).Value));

            // Back on the first account the longer list returns, and "en" is selected.
            view.FindControl<ComboBox>("PlatformCombo")!.SelectedIndex = 0;
            await settle(() => vm.ComboLangItems.Count > 1);
            Assert.Equal("en", ((ComboOption)langCombo.SelectedItem!).Value);
        }

        /// <summary>Runs the UI jobs until the account's answer has come back (up to 5 s).</summary>
        private static async Task settle(Func<bool> done)
        {
            // 250 rounds of 20 ms give the 5 s limit; it returns early once done is true and does
            // not fail on timeout, leaving that to the caller's asserts.
            for (int i = 0; i < 250 && !done(); i++) { await Task.Delay(20); Dispatcher.UIThread.RunJobs(); }
        }

        [AvaloniaFact]
        public async Task TabBadges_AreTotalledOnTheGroupMenuItem()
        {
            var groupVm = await groupWithChats(2);
            var tabs = groupVm.getChatTabs().ToList();
            // Badge texts 3 and 4 on the two tabs add up to 7 on the group menu item.
            chatVm(tabs[0]).setTabTipsText("3");
            chatVm(tabs[1]).setTabTipsText("4");
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("7", ((BadgeControl)_menuItem.Header!).BadgeText);
        }

        [AvaloniaFact]
        public async Task RenameBox_RefusesEmptyNameAndRenamesTheTab()
        {
            var groupVm = await groupWithChats(1);
            var tab = groupVm.getChatTabs().Single();
            // The tab's Tag holds the chat id.
            string chatId = tab.Tag!.ToString()!;
            var owner = new Window();
            owner.Show();
            var box = new TrInputBox(long.Parse(chatId));
            // The returned task completes with the box's result when it closes; it is awaited only
            // after the clicks.
            var result = box.ShowDialog<bool>(owner);
            var okButton = box.FindControl<Button>("ButtonOk")!;

            // A single space counts as empty, so the box stays open.
            box.FindControl<TextBox>("TitleTextBox")!.Text = " ";
            okButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            Assert.True(box.IsVisible);

            box.FindControl<TextBox>("TitleTextBox")!.Text = "Sales B";
            okButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            // A non-blank title closes the box with true.
            Assert.True(await result);
            // The group page reloads the title, after which the tab header and the chat's view
            // model both show the new name.
            groupVm.resetChatTitle(chatId);
            Assert.Equal("Sales B", tabTitle(tab));
            Assert.Equal("Sales B", chatVm(tab).ChatTitle);
        }

        [AvaloniaFact]
        public async Task DeletingAChat_RemovesTabRowAndBrowserData()
        {
            var groupVm = await groupWithChats(2);
            string chatId = groupVm.getChatTabs().First().Tag!.ToString()!;
            // The chat's browser data path, read before deletion so its removal can be checked.
            string dataDir = QiUtil.getViewUserPath(chatId);

            // deleteChat returns true and removes the tab, the row and this folder.
            Assert.True(groupVm.deleteChat(chatId));
            Assert.Single(groupVm.getChatTabs());
            Assert.Null(groupVm.findChatTab(chatId));
            Assert.False(Directory.Exists(dataDir));
            Assert.Equal(1, new ChatSetHelper().getGroupChatsetNums(groupVm.GroupId));
        }

        [AvaloniaFact]
        public async Task PubWindow_RefusesTakenTitleAndSavesTitleAndGroup()
        {
            var groupVm = await groupWithChats(2);
            var tabs = groupVm.getChatTabs().ToList();
            // Giving the first chat the second tab's title must be refused as already taken.
            var pubVm = new ChatsetPubViewModel(null, chatVm(tabs[0]).ChatId, chatVm(tabs[0]), null) { ChatTitle = tabTitle(tabs[1]) };
            Assert.False(await pubVm.Save());
            Assert.Equal("名称已存在，请换一个名称", pubVm.ErrorMessage);

            pubVm.ChatTitle = "Sales A";
            // GroupItems[1] is the second group, so Save also moves the chat.
            pubVm.NewGroupId = pubVm.GroupItems[1].Value;
            Assert.True(await pubVm.Save());
            var saved = new ChatSetHelper().getChatSetInfo(chatVm(tabs[0]).ChatId).info;
            Assert.Equal(("Sales A", pubVm.GroupItems[1].Value), (saved.chatset_title, saved.chatset_groupid));
            // The open chat's view model takes the new title without a reload.
            Assert.Equal("Sales A", chatVm(tabs[0]).ChatTitle);
        }

        [AvaloniaFact]
        public async Task PubWindow_ColourIsReadableByTheChatPage()
        {
            var groupVm = await groupWithChats(1);
            var vm = chatVm(groupVm.getChatTabs().First());
            // #FF00008B is opaque with red 0, green 0, blue 139.
            var pubVm = new ChatsetPubViewModel(null, vm.ChatId, vm, null) { SelfColor = Avalonia.Media.Color.Parse("#FF00008B") };
            Assert.True(await pubVm.Save());
            // The page reads the colour as a CSS rgba string with alpha to two decimals, so alpha
            // FF gives 1.00.
            Assert.Equal("rgba(0, 0, 139, 1.00)", vm.getSelfLangColor());
        }
    }
}
