/*
 * Drives one chat tab: it hosts the chat webview, loads the chat's saved settings, and keeps a
 * one-line status of translation, group and proxy state. The constructor runs in a fixed order. It
 * places the browser, fills the account combo, reads the chat settings (which set AccountId),
 * loads that account's languages, then builds the quick-reply grid, the outbound filter and the
 * status line. setPageId and resetPageLangSet lay page-level languages over the chat-level ones.
 * The toggle commands save through ChatSetHelper and flip the checkbox back when saving fails.
 * getTransMessage turns outgoing text into a translation request built from the saved account,
 * platform and languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using System.Timers;
using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.Models.FastMessage;
using RalmeRo.TransControls.Webview2Browser;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Toasts;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RalmeRo.Models.Trans;
using Avalonia.Threading;
using Avalonia.Styling;
using Avalonia.LogicalTree;

using RalmeRo.Models.Api.Platform;
using System.Collections.ObjectModel;
using SukiUI.Controls;
using RalmeRo.Models.Api.Member;
using Material.Icons;
using RalmeRo.ViewModels;

using RalmeRo.Models.ChatSet;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Api.ChatSet;
using RalmeRo.TransControls.Message;



namespace RalmeRo.TransControls.Chat
{
    public partial class ChatViewModel : ViewModelBase
    {

        #region  常用
        /// <summary>
        /// Starts from the shared GlobalState value when the view model is created; the setter only
        /// raises change notification and does not write back to GlobalState.
        /// </summary>
        private bool _isChatRightOpen = GlobalState.IsChatRightOpen;

        public bool IsChatRightOpen
        {
            get { return _isChatRightOpen; }
            set
            {
                SetAndRaise(ref _isChatRightOpen, value);
            }
        }
        

        /// <summary>
        /// The toast manager is handed in by the caller, and every confirmation toast in this class
        /// goes through it.
        /// </summary>
        public ISukiToastManager ToastManager; //传入换成 引用

        [ObservableProperty]
        private bool _setShowDialog= true;

        [ObservableProperty]
        private bool _isCustom;

        [ObservableProperty]
        private string _outSendToolTip = "打开外部发送";

        [ObservableProperty]
        private string _outSendMessage = string.Empty;

        [ObservableProperty]
        private MaterialIconKind _popupSendKind = MaterialIconKind.Send;

        private bool _isStart;

        #endregion
        #region 公共区
        [ObservableProperty]
        private string _chatId = string.Empty;

        [ObservableProperty]
        private string _chatTitle = string.Empty;

        [ObservableProperty]
        private bool _isWsShow;
        [ObservableProperty]
        private bool _isCommandShow= true;

        /// <summary>
        /// Filled from chatset_type in loadData.
        /// </summary>
        private string  _chatType = string.Empty;

        [ObservableProperty]
        private bool _isTransOpen=true;

        [ObservableProperty]
        private bool _isGroupTransOpen;

        [ObservableProperty]
        private bool _isCommentOpen;

        [ObservableProperty]
        private string _platformCode = string.Empty;

        [ObservableProperty]
        private string _transLangInfo = string.Empty;

        [ObservableProperty]
        private string _bottomTransInfo = "翻译：关";
        [ObservableProperty]
        private string _bottomGroupInfo = "群组：关";
        [ObservableProperty]
        private string _bottomProxyInfo = "代理：关";
        [ObservableProperty]
        private bool _isAllowSingleSet;

        [ObservableProperty]
        private string _accountId = string.Empty;

        /// <summary>
        /// Holds the last account the platform combo handler acted on, so a selection change that
        /// leaves AccountId unchanged does not save or reload anything.
        /// </summary>
        private string _currAccountId = string.Empty;

        /// <summary>
        /// Set by resetPageLangSet: 1 when no page id is known, 2 when a page id is set.
        /// </summary>
        private int _chatLangType;
        #endregion
        #region 快捷回复
        public ObservableCollection<FastMessageItemInfo> FastSendItems { get; set; } = new();

        private string _searchKey = string.Empty;

        /// <summary>
        /// Paging state for the quick-reply grid: page size sent with each request, current page
        /// (1-based), and the total page count from the last response.
        /// </summary>
        private int _fastsendPageSize = 30;
        private int _fastsendCurrPage = 1;
        private int _fastsendTotalPage = 1;


        [ObservableProperty]
        private string _fastsendPageInfo = "0 / 0 ";
        #endregion
        #region 出站快捷
        /// <summary>
        /// Matches an outbound item when the typed text is a substring of its Pinyin or its Title,
        /// using string.Contains, which compares ordinally and is case-sensitive.
        /// </summary>
        public Func<string, IEnumerable<FastSendOutItem>> CustomFilter { get; set; }
        private int _fastsendCountItems = 0;

        FastSendOutItem _outSelectedItem;

        /// <summary>
        /// Picking a non-null item copies its Text into the outbound message box; clearing the
        /// selection leaves the typed message as it is.
        /// </summary>
        public FastSendOutItem OutSelectedItem
        {
            get { return _outSelectedItem; }
            set
            {
                _outSelectedItem = value;
                OnPropertyChanged(nameof(OutSelectedItem));
                if (value != null)
                {
                    OutSendMessage = value.Text;
                }
            }
        }

        #endregion
        #region 平台
        [ObservableProperty]
        private ObservableCollection<ComboOption> _platformItems = new ObservableCollection<ComboOption>();


        #endregion
        #region 语言设置

        [ObservableProperty]
        private ObservableCollection<ComboOption> _comboLangItems = new();

        [ObservableProperty]
        private string _selfLang= string.Empty;

        /// <summary>
        /// Saved self language, used for translation requests and the status line; SelfLang is the
        /// combo-bound value and can differ until SetLangEvent saves it.
        /// </summary>
        private string _selfRealLang = string.Empty;


        [ObservableProperty]
        private string _targetLang= string.Empty;
        

        /// <summary>
        /// Saved target language, kept apart from the combo-bound TargetLang in the same way as the
        /// self language.
        /// </summary>
        private string _targetRealLang =string.Empty;


        [ObservableProperty]
        private string _selfLangColor= "#FF0000";
        [ObservableProperty]
        private string _targetLangColor = "#0000FF";

        #endregion
        #region  代理设置
        [ObservableProperty]
        private List<ComboOption> _proxyTypeItems = new List<ComboOption>
        {
            new ComboOption {  Text = "http",Value = "http" },
            new ComboOption {  Text = "https",Value = "https" },
            new ComboOption {  Text = "socks5",Value = "socks5" }
        };
        [ObservableProperty]
        private bool _isProxy;

        /// <summary>
        /// Saved proxy state shown in the status line; IsProxy follows the checkbox and only
        /// replaces this once SaveProxyEvent succeeds.
        /// </summary>
        private bool _isRealProxy;

        [ObservableProperty]
        private string _proxyType = "http"; // 默认值设置

        [ObservableProperty]
        private string _proxyHost = string.Empty;

        [ObservableProperty]
        private string _proxyPort = string.Empty;

        [ObservableProperty]
        private string _proxyUsername = string.Empty;

        [ObservableProperty]
        private string _proxyPassword = string.Empty;
        #endregion
        #region 外发快捷
        [ObservableProperty]
        private ObservableCollection<FastSendOutItem> _fastSendOutItems = new ObservableCollection<FastSendOutItem>();
        #endregion
        #region  构造函数
        private Curruser _currUser;
        /// <summary>
        /// Creates the current-user accessor on first use and reuses it afterwards; the
        /// getXxxHelper methods below cache their helpers the same way.
        /// </summary>
        private Curruser getCurruser()
        {
            return _currUser ?? (_currUser = new Curruser());
        }

        /// <summary>
        /// The call order matters: loadData sets AccountId before initLangCombo reads it, and the
        /// language combos are filled before buildBottomInfo turns the saved languages into text.
        /// </summary>
        public ChatViewModel(ChatView currView,long groupId, string chatId,ISukiToastManager toaManager, ChatGroupViewModel groupVm)
        {
            _currView = currView;
            _groupId = groupId;
            ChatId = chatId;
            ToastManager = toaManager;
            _groupVm = groupVm;
            loadChatView();
            initPlatformCombo();
            loadData();
            initLangCombo();
            buildFastSendItem();
            buildSendFastFilter();
            buildBottomInfo();

            // The selection handler is attached only after the first fill, so items added or
            // selected during construction do not reach it.
            var comboxPlatformbox = _currView.Find<Avalonia.Controls.ComboBox>("PlatformCombo");

            if (comboxPlatformbox != null)
            {
                comboxPlatformbox.SelectionChanged += PlatformCombo_SelectionChanged;
            }
        }
        private async void PlatformCombo_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Runs only for a non-empty account that differs from the last one handled. For
            // example, a combo change from account A to B saves B and reloads; a change event that
            // leaves the bound value at B does nothing.
            if(_currAccountId!= AccountId && !string.IsNullOrEmpty(AccountId))
            {
                _currAccountId = AccountId;
                await SetPlatformEvent();
            }
        }

        public void buildSendFastFilter()
        {
            // Copies the helper's outbound items into a new collection and points the filter at
            // it. The filter reads FastSendOutItems each time it runs, so it always searches the
            // current list.
            var getList = getFastMessageHelper().getOutItems();
            FastSendOutItems = new(getList);
            CustomFilter = input =>
            {
                return FastSendOutItems.Where(item=> item.Pinyin.Contains(input) || item.Title.Contains(input));
            };
        }
        #endregion

        #region 加载数据
        ChatSetHelper? _chatHelper;
        ChatPageHelper? _chatPageHelper;
        PlatformHelper? _platformHelper;
        LangListHelper? _langHelper;
        FastMessageHelper? _fastHelper;
        TransHelper? _transHelper;

        /// <summary>
        /// Each helper is made on first request and then reused for the life of this view model.
        /// </summary>
        private PlatformHelper getPlatformHelper()
        {
            return _platformHelper ?? (_platformHelper = new PlatformHelper());
        }

            private ChatSetHelper getChatsetHelper()
        {
            return _chatHelper??(_chatHelper = new ChatSetHelper());
        }

        private ChatPageHelper getChatPageHelper()
        {
            return _chatPageHelper ?? (_chatPageHelper = new ChatPageHelper());
        }

        private LangListHelper getLangHelper()
        {
            return _langHelper ?? (_langHelper = new LangListHelper());
        }

        private FastMessageHelper getFastMessageHelper()
        {
            return _fastHelper ?? (_fastHelper = new FastMessageHelper());
        }

        private TransHelper getTransHelper()
        {
            return _transHelper ?? (_transHelper = new TransHelper());
        }

        private ChatView _currView;

        private long _groupId;

        private ChatGroupViewModel _groupVm;

        /// <summary>
        /// Puts a new webview browser, tied to this group, chat and view, into the ChatViewPanel
        /// decorator; nothing happens if the panel is not found.
        /// </summary>
        private void loadChatView()
        {
            var panel = _currView.Find<Decorator>("ChatViewPanel");
            if (panel != null)
            {
                ChatWebviewBrowser browser = new(_groupId,ChatId,_currView);
                panel.Child = browser;
            }
        }

        /// <summary>
        /// Calls reInitBrowser on the browser already in the panel; nothing happens if the panel is
        /// missing or holds something else.
        /// </summary>
        public void reLoadChatView()
        {
            var panel = _currView.Find<Decorator>("ChatViewPanel");
            if (panel != null)
            {
                if (panel.Child is ChatWebviewBrowser chatBrowser)
                {
                    chatBrowser.reInitBrowser();
                }
            }
        }

        /// <summary>
        /// Called after proxy settings are saved. It reinitialises the existing browser in place
        /// and does not create a new one.
        /// </summary>
        public void reInitChatView()
        {
            var panel = _currView.Find<Decorator>("ChatViewPanel");
            if (panel != null)
            {
                if (panel.Child is ChatWebviewBrowser chatBrowser)
                {
                    chatBrowser.reInitBrowser();
                }
            }
        }


        /// <summary>
        /// Builds the status line from saved state only: the account's platform plus the display
        /// texts of the saved self and target languages. _accountInfo starts as an empty object, so
        /// the platform part is whatever that object holds until an account lookup succeeds.
        /// </summary>
        public void buildBottomInfo()
        {
            //翻译文本
            if(IsTransOpen)
            {
                // Built from four parts: "翻译:" + platform + " " + self language text + " - " +
                // target language text.
                BottomTransInfo = "翻译:";
                BottomTransInfo = BottomTransInfo + _accountInfo.platform;
                BottomTransInfo = BottomTransInfo + " " + getLangHelper().getLangTxt(_selfRealLang);
                BottomTransInfo = BottomTransInfo + " - " + getLangHelper().getLangTxt(_targetRealLang);
            }
            else
            {
                BottomTransInfo = "翻译:关";
            }
            
            //是否 群聊
            if (IsGroupTransOpen)
            {
                BottomGroupInfo = "群组：开";
            }
            else
            {
                BottomGroupInfo = "群组：关";
            }

            // Uses the saved proxy flag rather than the checkbox, so an unsaved proxy change does
            // not alter the status line.
            if(_isRealProxy)
            {
                BottomProxyInfo = "代理:开";
            }
            else
            {
                BottomProxyInfo = "代理:关";
            }
        }

        /// <summary>
        /// Requests one page of quick replies for the active user with the current search key and
        /// page. It binds the result to the FastSendListGrid, and clearing ItemsSource first makes
        /// the grid take the new collection.
        /// </summary>
        public void buildFastSendItem()
        {
            FastMessageGridRequest gridreq = new();
            gridreq.message_uid = getCurruser().getActiveCurrUser().curruser_uid;
            gridreq.searchkey = _searchKey;
            gridreq.pagesize = _fastsendPageSize;
            gridreq.pageno = _fastsendCurrPage;

            var gridRes = getFastMessageHelper().getGridInfo(gridreq); 

            FastSendItems = new ObservableCollection<FastMessageItemInfo>(gridRes.items);
            var dataGrid = _currView.Find<DataGrid>("FastSendListGrid");
            if (dataGrid != null)
            {
                dataGrid.ItemsSource = null; // 清空绑定
                dataGrid.ItemsSource = FastSendItems; // 重新绑定
                // The total page count and the "current/total" label, for example "2/5", are only
                // updated when the grid control is found.
                _fastsendTotalPage = gridRes.totalpage;
                FastsendPageInfo = _fastsendCurrPage.ToString() + "/" + _fastsendTotalPage.ToString();
            }
        }


        /// <summary>
        /// Reloads the current page of quick replies and then shows a success toast that closes
        /// after three seconds or on click.
        /// </summary>
        [RelayCommand]
        private void RefreshSendListEvent()
        {
            buildFastSendItem();
            this.ToastManager.CreateToast().OfType(NotificationType.Success).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                    .ByClicking().WithTitle("提示").WithContent("刷新完成").Queue();
        }

        /// <summary>
        /// Asks the hosting window's MainWindowViewModel to show the quick-reply management view;
        /// nothing happens if the window or its view model is not found.
        /// </summary>
        [RelayCommand]
        private void ManagerSendListEvent()
        {
            var crrWin = this._currView.FindAncestorOfType<SukiWindow>();
            if (crrWin != null)
            {
                var mainVm = crrWin.DataContext as MainWindowViewModel;
                if (mainVm != null)
                {
                    mainVm.showFastSendView();
                }
            }
        }

        [RelayCommand]
        private void SendListPrevEvent()
        {
            // Example: on page 1 the target is 0, which is below 1, so the page stays as it is and
            // a "first page" dialog opens on the hosting window.
            int targetPage = _fastsendCurrPage - 1;

            if (targetPage >= 1)
            {
                _fastsendCurrPage = targetPage;
                buildFastSendItem();
            }else{
                var crrWin = this._currView.FindAncestorOfType<SukiWindow>();
                if (crrWin != null)
                {
                    TrMessageBoxWindow.ShowDialog(crrWin, "已到第一页", false);
                }
            }
        }

        [RelayCommand]
        private void SendListNextEvent()
        {
            // Example: on page 3 of 3 the target 4 exceeds the total, so a "last page" dialog is
            // shown instead of loading.
            int targetPage = _fastsendCurrPage + 1;

            if (targetPage <= _fastsendTotalPage)
            {
                _fastsendCurrPage = targetPage;
                buildFastSendItem();
            }else{
                var crrWin = this._currView.FindAncestorOfType<SukiWindow>();
                if (crrWin != null)
                {
                    TrMessageBoxWindow.ShowDialog(crrWin, "已到最后一页", false);
                }
            }
        }

        /// <summary>
        /// Hands the text to the chat browser for sending; if the panel or browser is not present
        /// the text is silently dropped.
        /// </summary>
        private void sendFastMessage(string messageTxt)
        {
            var panel = _currView.Find<Decorator>("ChatViewPanel");
            if (panel != null)
            {
                if( panel.Child is ChatWebviewBrowser browser)
                {
                    browser.SendMessageTxt(messageTxt);
                }
            }
        }
        /// <summary>
        /// Looks up the quick reply by id and sends its text; a reply with empty text is not sent.
        /// </summary>
        public void FastSendDoubleTapped(long id) 
        {
            string messageTxt = getFastMessageHelper().getInfo(id).message_text;
            if (!string.IsNullOrEmpty(messageTxt))
            {
                sendFastMessage(messageTxt);
            }
        }

        MemberClientAccountInfo _accountInfo =new();
        /// <summary>
        /// Fetches the account's details for the active user. A failed lookup leaves the previous
        /// _accountInfo in place, and with isBuild true a successful one rebuilds the status line.
        /// </summary>
        private async Task setAccountInfo(string accountId, bool isBuild = true)
        {
            var memberApi = new MemberApi();
            var getMemberInfoResponse = await memberApi.getMemberAccountInfo(getCurruser().getActiveCurrUser().curruser_uid, accountId);
            if (getMemberInfoResponse.success)
            {
                _accountInfo = getMemberInfoResponse.info;
                if (isBuild)
                {
                    buildBottomInfo();
                }
            }
        }

        public string getUserId()
        {
            return getCurruser().getActiveCurrUser().curruser_uid;
        }

        /// <summary>
        /// Re-reads the chat-level title and languages, for example after the shared language
        /// window saves. It then calls resetPageLangSet, so page-level languages, where they exist,
        /// override the chat-level ones.
        /// </summary>
        public async Task resetPubInfo()
        {
            var chatId = ChatId;
            if (!string.IsNullOrEmpty(chatId))
            {
                // 执行请求
                var getChatInfoResponse = getChatsetHelper().getChatSetInfo(chatId);
                if (getChatInfoResponse.success)
                {
                    ChatTitle =getChatInfoResponse.info.chatset_title;

                    _selfRealLang = getChatInfoResponse.info.chatset_selflang;
                    _targetRealLang = getChatInfoResponse.info.chatset_targetlang;
                    SelfLang = getChatInfoResponse.info.chatset_selflang;
                    SelfLangColor = getChatInfoResponse.info.chatset_selfcolor;

                    TargetLang = getChatInfoResponse.info.chatset_targetlang;
                    TargetLangColor = getChatInfoResponse.info.chatset_targetcolor;

                    TransLangInfo = getLangHelper().getLangTxt(SelfLang) + "-" + getLangHelper().getLangTxt(TargetLang);
                    await resetPageLangSet();
                }
            }
        }

        //加载群组信息 开放翻译，开发备注，开发WS
        private void loadData()
        {
            // Reads the chat's saved settings once, during construction, and copies them into the
            // bound properties. Nothing is changed when ChatId is empty or the lookup fails.
            var chatId = ChatId;
            if (!string.IsNullOrEmpty(chatId))
            {
                // 执行请求
                var getChatInfoResponse = getChatsetHelper().getChatSetInfo(chatId);
                if (getChatInfoResponse.success)
                {
                    ChatTitle =getChatInfoResponse.info.chatset_title;
                    _chatType= getChatInfoResponse.info.chatset_type;
                    IsCustom = getChatInfoResponse.info.chatset_iscustom;
                    IsTransOpen = getChatInfoResponse.info.chatset_isopen;
                    IsGroupTransOpen = getChatInfoResponse.info.chatset_isgrouptrans;
                    IsCommentOpen = getChatInfoResponse.info.chatset_iscomment;
                    AccountId = getChatInfoResponse.info.chatset_accountid;
                    QiLog.info("chatRes.info.chatset_accountid:" + getChatInfoResponse.info.chatset_accountid);
                    if (!string.IsNullOrEmpty(AccountId) )
                    {
                        // Not waited for: blocking the UI thread here deadlocks once the lookup
                        // resumes on it. The status line is rebuilt when the account info arrives;
                        // the constructor builds it again once the languages are loaded.
                        _ = setAccountInfo(AccountId);
                    }
                    PlatformCode = getChatInfoResponse.info.chatset_platform;



                    // The saved and combo-bound languages start out equal; they only differ once
                    // the user changes a combo without saving.
                    _selfRealLang = getChatInfoResponse.info.chatset_selflang;
                    _targetRealLang = getChatInfoResponse.info.chatset_targetlang;
                    SelfLang= _selfRealLang;
                    SelfLangColor = getChatInfoResponse.info.chatset_selfcolor;
                    TargetLang = _targetRealLang;
                    TargetLangColor = getChatInfoResponse.info.chatset_targetcolor;
                    TransLangInfo = getLangHelper().getLangTxt(SelfLang) + "-" + getLangHelper().getLangTxt(TargetLang);
                    // The proxy checkbox and the saved proxy flag start from the same stored
                    // value.
                    IsProxy = getChatInfoResponse.info.chatset_isproxy;
                    _isRealProxy = getChatInfoResponse.info.chatset_isproxy; 
                    ProxyType = getChatInfoResponse.info.chatset_proxytype;
                    ProxyHost = getChatInfoResponse.info.chatset_proxyhost;
                    ProxyPort = getChatInfoResponse.info.chatset_proxyport;
                    ProxyUsername = getChatInfoResponse.info.chatset_proxyusername;
                    ProxyPassword = getChatInfoResponse.info.chatset_proxypassword;

                    // 判断类型
                    if (getChatInfoResponse.info.chatset_type == "whatsapp")
                    {
                        // Only switched on here, never back off, so it reflects the type read at
                        // construction.
                        IsWsShow = true;
                    }
                    
                }
            }
        }

        #endregion

        #region 平台

        [RelayCommand]
        private void RefreshPlatEvent()
        {
            initPlatformCombo();
        }

        /// <summary>
        /// Rebuilds the account list from the platform helper, with account id as the value and
        /// platform name as the text. The previous selected index is remembered and restored.
        /// Example: with index 2 selected before a refresh, index 2 is selected again after the
        /// refill. On the first fill the combo is empty, so the index stays 0.
        /// </summary>
        private void initPlatformCombo()
        {
            var comboxPlatformbox = _currView.Find<ComboBox>("PlatformCombo");
            int selectIndex = 0;
            if (comboxPlatformbox != null)
            {
                if(comboxPlatformbox.Items.Count>0)
                {
                    // Read before PlatformItems is cleared, since clearing the bound list resets
                    // the selection.
                    selectIndex= comboxPlatformbox.SelectedIndex;
                }

                // 获取请求
                var getMemberPlatformListResponse = getPlatformHelper().getPlatformList();
                // A null list leaves the existing items and selection untouched.
                if (getMemberPlatformListResponse != null)
                {
                    PlatformItems.Clear();
                    foreach (var accInfo in getMemberPlatformListResponse)
                    {
                        ComboOption comboMemberPlatformInfo = new();
                        comboMemberPlatformInfo.Value = accInfo.accountid;
                        comboMemberPlatformInfo.Text = accInfo.platform;
                        PlatformItems.Add(comboMemberPlatformInfo);
                    }

                    comboxPlatformbox.InvalidateVisual();
                    // Before the view's DataContext is set the combo has no items yet; an index set then clears the bound account.
                    if (comboxPlatformbox.Items.Count > 0) comboxPlatformbox.SelectedIndex = selectIndex;
                }
            }
        }

        /// <summary>
        /// Loads the language list for the current account into the language combos. Entries whose
        /// code is "1000" are left out. A failed response leaves the old list and the selected
        /// languages unchanged.
        /// </summary>
        private void initLangCombo()
        {
            var accountId = _accountId;

            GetMemberPlatformLangRequest req = new();
            req.accountid = accountId;
            var getMemberPlatformLangListResponse = getPlatformHelper().getMemberPlatformLangList(req);
            if (getMemberPlatformLangListResponse.success)
            {
                ComboLangItems.Clear();
                foreach (var langInfo in getMemberPlatformLangListResponse.items)
                {
                    if (langInfo.code != "1000")
                    {
                        ComboOption comboOption = new();
                        comboOption.Value = langInfo.code;
                        comboOption.Text = langInfo.text;
                        ComboLangItems.Add(comboOption);
                    }
                }
                // Refilling drops the combos' selection: setting the languages again selects them
                // in the new list where the account offers them.
                string selfLang = SelfLang, targetLang = TargetLang;
                SelfLang = TargetLang = string.Empty;
                SelfLang = selfLang;
                TargetLang = targetLang;
            }
        }

        public string getAccountId()
        {
            return AccountId;
        }

        public string getPlatform()
        {
            return PlatformCode;
        }

        /// <summary>
        /// The open/closed state lives in GlobalState, so it is shared by every chat view. This
        /// view's popup, tooltip and icon are set to match the new state on each toggle.
        /// </summary>
        [RelayCommand]
        private void ShowPopupSendEvent()
        {
            if (GlobalState.IsChatBottomOpen)
            {
                GlobalState.IsChatBottomOpen = false;
                var popup = _currView.GetControl<Popup>("SendPopup");
                popup.IsOpen = false;
                OutSendToolTip = "打开外部发送";
                PopupSendKind = MaterialIconKind.Send;
            }
            else
            {
                GlobalState.IsChatBottomOpen = true;
                var popup = _currView.GetControl<Popup>("SendPopup");
                popup.IsOpen = true;
                OutSendToolTip = "关闭外部发送";
                PopupSendKind = MaterialIconKind.Close;
            }
        }

        public bool getIsTransOpen()
        {
            return IsTransOpen;
        }

        public bool getGroupTransStatus()
        {
            return IsGroupTransOpen;
        }

        public bool getCommentIsOpen()
        {
            return IsCommentOpen;
        }

        private string _pageId = string.Empty;

        /// <summary>
        /// Loads the language setting saved for this chat and the current page (_pageId may be
        /// empty). When the saved entry names an account, its languages become both the combo and
        /// saved values. If that account differs from AccountId, the account is looked up and
        /// adopted only when the lookup succeeds. An entry with no account keeps the current
        /// languages. The status line is rebuilt in every case.
        /// </summary>
        private async Task resetPageLangSet()
        {
            // 1. 获取当前用户 UID
            string currentUserUid = getCurruser().getActiveCurrUser().curruser_uid;

            var getPageLangInfoResponse = getChatPageHelper().getInfo(currentUserUid, ChatId, _pageId);
            if (string.IsNullOrEmpty(_pageId))
            {
                _chatLangType = 1;
            }
            else
            {
                _chatLangType = 2;
            }
            if (!string.IsNullOrEmpty(getPageLangInfoResponse.accountid))
            {
                var currAccountId = getPageLangInfoResponse.accountid;
                SelfLang = getPageLangInfoResponse.selflang;
                _selfRealLang = getPageLangInfoResponse.selflang;
                TargetLang = getPageLangInfoResponse.targetlang;
                _targetRealLang = getPageLangInfoResponse.targetlang;
                if (_accountInfo == null || AccountId != currAccountId)
                {
                    //获取账号信息
                    var memberApi = new MemberApi();
                    var getMemberInfoResponse = await memberApi.getMemberAccountInfo(currentUserUid, currAccountId);
                    if (getMemberInfoResponse.success)
                    {
                        _accountInfo = getMemberInfoResponse.info;
                        AccountId = currAccountId;
                    }
                }
            }
            buildBottomInfo();
        }

        /// <summary>
        /// Runs only when the page id actually changes. Pages whose id begins with "000", and an
        /// empty id, do not allow a per-page language setting. As an async void method, its
        /// exceptions are raised on the caller's synchronisation context and cannot be awaited.
        /// </summary>
        public async void setPageId(string pageId)
        {
            if(!pageId.Equals(_pageId))
            {
                _pageId = pageId;
                if (string.IsNullOrEmpty(pageId))
                {
                    IsAllowSingleSet = false;
                }
                else
                {
                    if (pageId.Substring(0, 3) == "000")
                    {
                        IsAllowSingleSet = false;
                    }
                    else
                    {
                        IsAllowSingleSet = true;
                    }
                }
                // Awaited, not waited on: blocking the UI thread deadlocks once the account
                // lookup resumes on it. The page's languages are set before that lookup.
                await resetPageLangSet();
            }
        }

        public string getPageId()
        {
            return _pageId;
        }
        public string getSelfLang()
        {
            return _selfRealLang;
        }
        /// <summary>
        /// Colours longer than seven characters, such as "#80FF0000" (nine characters), go through
        /// HexToRgba. A plain "#FF0000" (seven characters) is returned unchanged.
        /// </summary>
        public string getSelfLangColor()
        {
            if(SelfLangColor.Length > 7)
            {
               return QiUtil.HexToRgba(SelfLangColor);
            }
            return SelfLangColor;
        }
        // 拿到目标语言
        public string getTargetLang()
        {
            return _targetRealLang;
        }

        /// <summary>
        /// Same rule as getSelfLangColor: values longer than seven characters are converted with
        /// HexToRgba and shorter ones are returned as they are.
        /// </summary>
        public string getTargetLangColor()
        {
            if (TargetLangColor.Length > 7)
            {
                return QiUtil.HexToRgba(TargetLangColor);
            }

            return TargetLangColor;
        }


        /// <summary>
        /// Opens the comment editor for this chat and the given user code, owned by the hosting
        /// window; nothing opens when no hosting window is found.
        /// </summary>
        public void setCommentInfo(string userCode)
        {
            CommentEditWindow EditWindow = new CommentEditWindow(this, ChatId, userCode);


            var crrOwner = _currView.FindAncestorOfType<SukiWindow>();
            if (crrOwner != null)
            {
                EditWindow.Show(crrOwner);
            }
        }

        /// <summary>
        /// Returns the stored comment JSON for the active user, user code and chat; ChatId is
        /// parsed as a long here.
        /// </summary>
        public string getCommentInfo(string userCode)
        {
            string userid = getCurruser().getActiveCurrUser().curruser_uid;
            CommentHelper commentHelper = new CommentHelper();
            return  commentHelper.getCommentJson(userid, userCode, Int64.Parse(ChatId));  
        }

        #endregion
        #region 监听绿点
        private string _tipsText = string.Empty;

        public string getTipsText()
        {
            return _tipsText;
        }
        /// <summary>
        /// The work is posted to the UI thread, so callers on any thread can use it. Only a changed
        /// text updates the tab badge and the group's total. The uncapped text is stored in
        /// _tipsText, while counts above 99 show as "99". For example, "150" is stored as "150" and
        /// displayed as "99". An empty text clears the badge.
        /// </summary>
        public void setTabTipsText(string tipsText)
        {
            Dispatcher.UIThread.Post(() =>
            {
            if (!tipsText.Equals(getTipsText()))
            {
                _tipsText = tipsText;
                var tabItem = _currView.FindLogicalAncestorOfType<TabItem>();
                if (tabItem != null)
                {
                    if (tabItem.Header is RalmeRo.TransControls.Badge.Badge badge)
                    {
                        if (string.IsNullOrEmpty(tipsText))
                        {
                            badge.BadgeText = tipsText;
                        }else{
                            if(int.Parse(tipsText)>99)
                            {
                                tipsText = "99";
                            }
                            badge.BadgeText = tipsText;
                        }

                        _groupVm.setGroupTipText();
                    }
                }
                }

            });

        }
        #endregion
        #region 公共区
        /// <summary>
        /// Opens the chat-wide settings window for this chat, owned by the hosting window; it
        /// receives this view model as well as ChatId.
        /// </summary>
        [RelayCommand]
        private void SetChatPubLangEvent()
        {
            ChatsetPubWindow langSetWindow = new ChatsetPubWindow(ChatId, this);
            var crrOwner = _currView.FindAncestorOfType<SukiWindow>();
            if (crrOwner != null)
            {
                langSetWindow.Show(crrOwner);
            }
        }
        /// <summary>
        /// Saves the combo-chosen languages for this chat, page, platform and account. Only after a
        /// successful save do they become the languages used for translation and shown in the
        /// status line. With isShow false the result is not announced.
        /// </summary>
        [RelayCommand]
        private void SetLangEvent(bool isShow = false)
        {
            ChatPageLangInfo req = new();
            req.uid = getCurruser().getActiveCurrUser().curruser_uid;
            req.chatid = ChatId;
            req.pageid = _pageId;
            req.platform= PlatformCode;
            req.accountid = _accountId;
            req.selflang = SelfLang;
            req.targetlang= TargetLang;

            var res =getChatPageHelper().saveChatPageInfo(req,true);
            if(res)
            {
                _selfRealLang = SelfLang;
                _targetRealLang = TargetLang;
                buildBottomInfo();
                if (isShow)
                {
                    this.ToastManager.CreateToast().OfType(NotificationType.Success).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                    .ByClicking().WithTitle("提示").WithContent("独立翻译设置成功").Queue();
                }
            }else{
                if (isShow)
                {
                    this.ToastManager.CreateToast().OfType(NotificationType.Warning).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                    .ByClicking().WithTitle("提示").WithContent("独立翻译设置失败").Queue();
                }
            }
        }

        private void ResetChatWebStatus()
        {
            _currView.Find<Decorator>("ChatViewPanel");
        }

        public void resetCommentInfo(string userCode)
        {
            _currView.Find<Decorator>("ChatViewPanel");
        }

        /// <summary>
        /// Saves the group-translation flag; on failure the flag is flipped back and the toast is
        /// shown as a warning.
        /// </summary>
        [RelayCommand]
        private void GoupOpenChangeEvent(bool isShow= false)
        {
            // The checkbox binding has already updated IsGroupTransOpen, so the new state is sent.
            // ChatId must parse as a long here and in the other toggles. When nothing is saved the
            // checkbox goes back to the saved state and the toast says so.
            bool saved = getChatsetHelper().setGroupOpen(Int64.Parse(ChatId),IsGroupTransOpen);
            if (!saved) IsGroupTransOpen = !IsGroupTransOpen;

            string info = "群组翻译关闭";
            if(IsGroupTransOpen)
            {
                info = "群组翻译打开";
            }
            if (!saved) info = "保存失败，" + info;
            ResetChatWebStatus();
            buildBottomInfo();
            if(isShow)
            {
                this.ToastManager.CreateToast().OfType(saved ? NotificationType.Success : NotificationType.Warning).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                .ByClicking().WithTitle("提示").WithContent(info).Queue();
            }

        }

        /// <summary>
        /// Same save-or-revert pattern as the group toggle. The status line is not rebuilt because
        /// it does not show the comment state.
        /// </summary>
        [RelayCommand]
        private void CommentOpenChangeEvent(bool isShow = false)
        {
            bool saved = getChatsetHelper().setCommentOpen(Int64.Parse(ChatId), IsCommentOpen);
            if (!saved) IsCommentOpen = !IsCommentOpen;

            string info = "备注关";
            if (IsCommentOpen)
            {
                info = "备注开";
            }
            if (!saved) info = "保存失败，" + info;
            if(isShow)
            {
                this.ToastManager.CreateToast().OfType(saved ? NotificationType.Success : NotificationType.Warning).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                .ByClicking().WithTitle("提示").WithContent(info).Queue();
            }

        }


        /// <summary>
        /// Same save-or-revert pattern, but the toast is always shown, and the status line is
        /// rebuilt because it reflects the translation state.
        /// </summary>
        [RelayCommand]
        private void TransOpenChangeEvent()
        {
            bool saved = getChatsetHelper().setTransOpen(Int64.Parse(ChatId), IsTransOpen);
            if (!saved) IsTransOpen = !IsTransOpen;
            string info = "翻译关闭，发送消息将原文发出";
            if (IsTransOpen)
            {
                info = "翻译打开,发送消息正常翻译";
            }
            if (!saved) info = "保存失败，" + info;
            ResetChatWebStatus();
            buildBottomInfo();
            this.ToastManager.CreateToast().OfType(saved ? NotificationType.Success : NotificationType.Warning).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                .ByClicking().WithTitle("提示").WithContent(info).Queue();
        }

        /// <summary>
        /// Saves the newly selected account on the chat first, then looks it up to get its platform
        /// code. It reloads the language list for that account and rebuilds the status line. If the
        /// lookup fails, PlatformCode and _accountInfo keep their old values, but the languages and
        /// status line are still refreshed.
        /// </summary>
        private async Task SetPlatformEvent()
        {
            if (!string.IsNullOrEmpty(AccountId))
            {
                getChatsetHelper().setAccountId(Int64.Parse(ChatId), AccountId);
                var memberApi = new MemberApi();
                var getMemberInfoResponse = await memberApi.getMemberAccountInfo(getCurruser().getActiveCurrUser().curruser_uid, AccountId);
                if (getMemberInfoResponse.success)
                {
                    _accountInfo = getMemberInfoResponse.info;
                    PlatformCode = _accountInfo.platcode;
                }
                initLangCombo();
                buildBottomInfo();
            }
        }

        /// <summary>
        /// Sends the whole proxy form in one request. Only on success does the saved flag change
        /// and the browser get reinitialised, so the new proxy settings take effect. A failed save
        /// adds the server's message to the warning toast when isShow is true.
        /// </summary>
        [RelayCommand]
        private void SaveProxyEvent(bool isShow= false)
        {
            ChatSetProxyObj param = new();
            param.chatset_id = ChatId;
            param.chatset_isproxy = IsProxy;
            param.chatset_proxytype = ProxyType;
            param.chatset_proxyhost = ProxyHost;
            param.chatset_proxyport = ProxyPort;
            param.chatset_proxyusername = ProxyUsername;
            param.chatset_proxypassword = ProxyPassword;

            var saveResponse = getChatsetHelper().saveChatSetProxyInfo(param);

            if(saveResponse.success)
            {
                _isRealProxy = IsProxy;
                reInitChatView();
                buildBottomInfo();
                if (isShow)
                {
                    this.ToastManager.CreateToast().OfType(NotificationType.Success).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                    .ByClicking().WithTitle("提示").WithContent("代理配置修改成功").Queue();
                }
            }else{
                if (isShow)
                {
                    this.ToastManager.CreateToast().OfType(NotificationType.Warning).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
                    .ByClicking().WithTitle("提示").WithContent("代理配置修改失败."+ saveResponse.message).Queue();
                }
            }
        }

        /// <summary>
        /// Text that is empty after trimming only brings up a prompt dialog. Otherwise the trimmed
        /// text is sent through the chat browser and the input box is cleared.
        /// </summary>
        [RelayCommand]
        private async Task FastSendOutEvent()
        {
            if(string.IsNullOrEmpty(OutSendMessage.Trim()))
            {
                var crrWindow = this._currView.FindAncestorOfType<SukiWindow>();
                TrMessageBoxWindow.ShowDialog(crrWindow, "请输入内容", true);
            }else{
                string sendTxt = OutSendMessage.Trim();
                sendFastMessage(sendTxt);
                OutSendMessage = string.Empty;
            }
        }
        #endregion
        #region 获取翻译结果

        /// <summary>
        /// Trims the text and returns an empty string without a request when nothing is left.
        /// Otherwise it asks the translation helper to translate using the active user, the bound
        /// account and platform, and the saved (not combo) self and target languages. The
        /// messagetype value 2 is passed through unchanged.
        /// </summary>
        public async Task<string> getTransMessage(string sourceTxt)
        {
            sourceTxt = sourceTxt.Trim();
            string resultTxt = string.Empty;
            if (!string.IsNullOrEmpty(sourceTxt))
            {
                RalmeRo.Models.Trans.TransSourceInfo srcInfo = new RalmeRo.Models.Trans.TransSourceInfo();
                srcInfo.userid = getCurruser().getActiveCurrUser().curruser_uid;
                srcInfo.accountid = getAccountId();
                srcInfo.platform = getPlatform();
                srcInfo.sourceText = sourceTxt;
                srcInfo.sourceText = sourceTxt;
                srcInfo.messagetype = 2;
                srcInfo.sourceLang = getSelfLang();
                srcInfo.targetLang = getTargetLang();
                resultTxt = await getTransHelper().getQuareTiaget(srcInfo);
            }

            return resultTxt;
        }
        #endregion
    }
}
