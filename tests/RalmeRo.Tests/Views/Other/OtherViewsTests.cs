/*
 * Tests the quick-reply list, customer notes, cache settings and script update screens with the
 * shared ModelsFixture, reset before each test. Helpers show a view in a window, click buttons by
 * their text, and fill the active dialog's text boxes by control name. They then flush the UI
 * dispatcher so each click's effects are in place. Dialogs open through a test-owned
 * SukiDialogManager, so ActiveDialog gives the tests the edit view or the confirm buttons. Checks
 * go to the view models' lists, the database contexts and the fixture's recorded requests.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.ChatViewUtil;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.FastMessage;
using RalmeRo.Tests.Models;
using RalmeRo.TransControls.Badge;
using RalmeRo.TransControls.CacheSet;
using RalmeRo.TransControls.Chat;
using RalmeRo.TransControls.Customer;
using RalmeRo.TransControls.FastSend;
using RalmeRo.TransControls.LoadScript;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;
using Control = Avalonia.Controls.Control;

namespace RalmeRo.Tests.Views.Other
{
    /// <summary>
    /// The quick-reply, customer-note, cache and script screens doing their jobs through their view models.
    /// </summary>
    [Collection("Models")]
    public class OtherViewsTests
    {
        private readonly ModelsFixture _f;
        /// <summary>
        /// One dialog manager per test, handed to each list view so its edit and confirm dialogs
        /// show up in ActiveDialog.
        /// </summary>
        private readonly SukiDialogManager _dialogs = new();
        private readonly SukiToastManager _toasts = new();

        public OtherViewsTests(ModelsFixture f) { _f = f; f.Reset(); }

        /// <summary>
        /// Shows the view in a new window and runs queued UI work, so named controls can be found
        /// and bound values are in place.
        /// </summary>
        private static T show<T>(T view) where T : Control
        {
            new Window { Content = view }.Show();
            Dispatcher.UIThread.RunJobs();
            return view;
        }

        /// <summary>
        /// Searches every logical descendant of root for buttons.
        /// </summary>
        private static void click(ILogical root, string content) => click(root.GetLogicalDescendants().OfType<Button>(), content);

        private static void click(IEnumerable<Button> buttons, string content)
        {
            // Matches the trimmed string content, so a label such as "保 存" must be given with its
            // inner space; First throws if no button matches.
            buttons.First(b => (b.Content as string)?.Trim() == content)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>The active dialog's view, set to text by the given field names.</summary>
        private T dialogView<T>(params (string name, string text)[] fields) where T : Control
        {
            // Here the dialog's ViewModel holds the edit view itself; IsType fails the test if it
            // is another type.
            var view = Assert.IsType<T>(_dialogs.ActiveDialog!.ViewModel);
            show(view);
            // An unknown control name gives null and fails on the dereference.
            foreach (var (name, text) in fields) view.FindControl<TextBox>(name)!.Text = text;
            return view;
        }

        [AvaloniaFact]
        public void QuickRepliesAreAddedEditedAndDeleted()
        {
            var list = show(new FastSendListView(_dialogs, _toasts));
            var vm = (FastSendListViewModel)list.DataContext!;

            vm.AddEventCommand.Execute(null);
            // Empty title with content given; saving must be refused with the message in MsgText.
            var edit = dialogView<FastSendEditView>(("TitleTextBox", ""), ("ContentTextBox", "您好"));
            click(edit, "保 存");
            Assert.Equal("标题不能为空", edit.FindControl<TextBlock>("MsgText")!.Text);
            edit.FindControl<TextBox>("TitleTextBox")!.Text = "问候";
            click(edit, "保 存");
            // A valid save closes the dialog.
            Assert.Null(_dialogs.ActiveDialog);
            var item = Assert.Single(vm.FastSendList);
            // The stored reply carries code WH along with the typed title and text.
            Assert.Equal(("WH", "问候", "您好"), (item.message_code, item.message_title, item.message_text));

            var grid = list.FindControl<DataGrid>("SendListGrid")!;
            // Update and delete act on the grid's selected row, so the single row is selected
            // first.
            grid.SelectedItem = grid.ItemsSource!.Cast<object>().Single();
            vm.UpdateEventCommand.Execute(null);
            // Only the content changes; the title keeps its value.
            click(dialogView<FastSendEditView>(("ContentTextBox", "早上好")), "保 存");
            Assert.Equal("早上好", Assert.Single(vm.FastSendList).message_text);

            grid.SelectedItem = grid.ItemsSource!.Cast<object>().Single();
            vm.DelEventCommand.Execute(null);
            // Delete asks for confirmation, and the 确定 action button confirms it.
            click(((SukiDialog)_dialogs.ActiveDialog!).ActionButtons, "确定");
            Assert.Empty(vm.FastSendList);
        }

        [AvaloniaFact]
        public void QuickReplyRefreshShowsRowsSavedMeanwhile()
        {
            var list = show(new FastSendListView(_dialogs, _toasts));
            // A row saved directly through FastMessageHelper after the list loaded appears once
            // Refresh runs.
            new FastMessageHelper().saveFastInfo(new FastMessageInfo { message_uid = ModelsFixture.Uid, message_title = "问候", message_text = "您好" });
            ((FastSendListViewModel)list.DataContext!).RefreshEventCommand.Execute(null);
            Assert.Single(list.FindControl<DataGrid>("SendListGrid")!.ItemsSource!.Cast<object>());
        }

        [AvaloniaFact]
        public void QuickRepliesAreImportedFromAnExcelFile()
        {
            // A header row and two data rows; only the data rows become replies.
            string path = ModelsFixture.writeXlsx(("标题", "内容"), ("早安", "Good morning"), ("晚安", "Good night"));

            var vm = (FastSendListViewModel)show(new FastSendListView(_dialogs, _toasts)).DataContext!;
            vm.loadExcelEvent(path);
            // Both sides are sorted ordinally, so the import order does not matter.
            Assert.Equal(new[] { "早安", "晚安" }.OrderBy(t => t, StringComparer.Ordinal), vm.FastSendList.Select(i => i.message_title).OrderBy(t => t, StringComparer.Ordinal));
        }

        [AvaloniaFact]
        public async Task CustomerNotesAreWrittenFromTheChatListedEditedAndDeleted()
        {
            // A chat page in a window; its script asks for the note window of customer user1.
            var group = new ChatSetHelper().getChatsetGroupList().items[0];
            // The group page is built as in the chat tests, hosted in a SukiWindow that will own
            // the note window.
            var groupView = new ChatGroupView(long.Parse(group.chatsetgroup_id), group.chatsetgroup_title,
                new SukiSideMenuItem { Header = new Badge { Title = "g" } }, _toasts, _dialogs, null);
            var host = new SukiWindow { Content = groupView };
            host.Show();
            var groupVm = (ChatGroupViewModel)groupView.DataContext!;
            await new ChatAddViewModel(null, groupVm) { ChatType = "whatsapp", AddNum = 1 }.SaveChat();
            Dispatcher.UIThread.RunJobs();
            var chatVm = (ChatViewModel)((ChatView)groupVm.getChatTabs().Single().Content!).DataContext!;
            // Asking for user1's note opens a CommentEditWindow owned by the host window.
            await new ChatCallbackFunc(chatVm.ChatId, chatVm).setCommentInfo("user1");
            var window = Assert.IsType<CommentEditWindow>(host.OwnedWindows.Single());
            var chatEdit = (CustomerEditView)window.FindControl<ContentControl>("EditContent")!.Content!;

            // Saving with no name is refused.
            click(chatEdit, "保 存");
            Assert.Equal("姓名不能为空", chatEdit.FindControl<TextBlock>("MsgText")!.Text);
            chatEdit.FindControl<TextBox>("NameTextBox")!.Text = "王先生";
            // Status index 2 is stored as "2", and the 重要 tag box is ticked.
            chatEdit.FindControl<ComboBox>("StatusComboBox")!.SelectedIndex = 2;
            chatEdit.FindControl<WrapPanel>("TagPanel")!.Children.OfType<CheckBox>().First(c => (string)c.Content! == "重要").IsChecked = true;
            click(chatEdit, "保 存");
            // A valid save closes the note window, and the chat page can read the note back.
            Assert.False(window.IsVisible);
            Assert.Contains("王先生", chatVm.getCommentInfo("user1"));

            var list = show(new CustomerListView(_dialogs, _toasts));
            var vm = (CustomerListViewModel)list.DataContext!;
            // The list shows the one note with its code, name, status, tags and the chat it came
            // from.
            var note = Assert.Single(vm.CustomerList!);
            Assert.Equal(("user1", "王先生", "2", "重要"), (note.comment_usercode, note.comment_name, note.comment_status, note.comment_tags));
            Assert.Equal(chatVm.ChatId, note.comment_chatset);

            var grid = list.FindControl<DataGrid>("CustomerListGrid")!;
            grid.SelectedItem = grid.ItemsSource!.Cast<object>().Single();
            vm.UpdateEventCommand.Execute(null);
            // Editing from the list adds a phone number and keeps the name.
            click(dialogView<CustomerEditView>(("PhoneTextBox", "13800000000")), "保 存");
            Assert.Equal(("王先生", "13800000000"), (vm.CustomerList!.Single().comment_name, vm.CustomerList!.Single().comment_phone));

            // A key that matches nothing empties the list; clearing the key brings the note back.
            vm.SearchKey = "李";
            vm.reload();
            Assert.Empty(vm.CustomerList!);
            vm.SearchKey = "";
            vm.reload();
            grid.SelectedItem = grid.ItemsSource!.Cast<object>().Single();
            // Deleting with confirmation leaves the list empty.
            vm.DelEventCommand.Execute(null);
            click(((SukiDialog)_dialogs.ActiveDialog!).ActionButtons, "确定");
            Assert.Empty(vm.CustomerList!);
        }

        [AvaloniaFact]
        public void CacheDaysAreSavedAndCachesCleared()
        {
            string uid = ModelsFixture.Uid;
            // Each table gets one row 10 days old and one row 1 day old.
            using (var c = new ChatLogContext())
            {
                c.Add(new ChatLogEntity { chatlog_id = 1, chatlog_uid = uid, chatlog_createtime = DateTime.Now.AddDays(-10) });
                c.Add(new ChatLogEntity { chatlog_id = 2, chatlog_uid = uid, chatlog_createtime = DateTime.Now.AddDays(-1) });
                c.SaveChanges();
            }
            using (var c = new ChatCacheContext())
            {
                c.Add(new ChatCacheEntity { chatcache_id = 1, chatcache_uid = uid, chatcache_updatetime = DateTime.Now.AddDays(-10) });
                c.Add(new ChatCacheEntity { chatcache_id = 2, chatcache_uid = uid, chatcache_updatetime = DateTime.Now.AddDays(-1) });
                c.SaveChanges();
            }

            var vm = new CacheSetViewModel(null) { ChatCacheDays = 5, TransCacheDays = 7 };
            // OK saves both day counts and removes older rows: with limits of 5 and 7 days the
            // 10-day-old rows go and the 1-day-old rows stay.
            vm.OkCommand.Execute(null);
            var set = new MemberSet().getMembersetInfo(uid);
            Assert.Equal((5, 7), (set.memberset_cachedays, set.memberset_trcachedays));
            // A new view model loads the saved value; TransCacheDays is a decimal, hence 7m.
            Assert.Equal(7m, new CacheSetViewModel(null).TransCacheDays);
            using (var c = new ChatLogContext()) Assert.Equal(2, c.tbl_chatlog.Single().chatlog_id);
            using (var c = new ChatCacheContext()) Assert.Equal(2, c.tbl_chatcache.Single().chatcache_id);

            // Clearing empties both tables regardless of age.
            vm.ClearChatCacheCommand.Execute(null);
            vm.ClearTransCacheCommand.Execute(null);
            using (var c = new ChatLogContext()) Assert.Empty(c.tbl_chatlog);
            using (var c = new ChatCacheContext()) Assert.Empty(c.tbl_chatcache);
        }

        [AvaloniaFact]
        public void ScriptsAreUpdatedAndTheWindowCloses()
        {
            var window = new LoadScriptWindow();
            window.Show();
            ((LoadScriptViewModel)window.DataContext!).ExecuteOkCommand.Execute(null);
            // Waits up to 15 s, running UI jobs every 50 ms, for the window to close itself once
            // the update is done.
            var until = DateTime.Now.AddSeconds(15);
            while (window.IsVisible && DateTime.Now < until)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(50);
            }
            Assert.False(window.IsVisible);
            // The update made 18 script requests to the fixture.
            Assert.Equal(18, _f.CallCount("script/getscript"));
            // Script 21 now holds the text the fixture serves for it.
            Assert.Equal("script of WhatsApp", ScriptHelper.getScript(21));
        }
    }
}
