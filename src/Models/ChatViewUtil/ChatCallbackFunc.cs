/*
 * Exposes a COM-visible (AutoDual) set of async callbacks bound to one chat id and one
 * ChatViewModel, both fixed at construction. Through them, callers across COM read translation
 * switches, colours, language pairs and notes, and push page id, tab tips and notes back. Most
 * reads call the view model inside Task.Run on a thread-pool thread. Writes are marshalled to the
 * Avalonia UI thread, either posted without waiting or awaited through InvokeAsync. Translation
 * requests are assembled into TransSourceInfo or TransBatchSourceInfo and passed to a TransHelper
 * that is created on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using Newtonsoft.Json;
using RalmeRo.Models.Trans;
using RalmeRo.TransControls.Chat;

namespace RalmeRo.Models.ChatViewUtil
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ChatCallbackFunc
    {
        /// <summary>
        /// Created lazily by getTransHelper and shared by single and batch translation.
        /// </summary>
        private TransHelper _transHelper;
        private string _chatId;
        private ChatViewModel _chatviewModel;
        public ChatCallbackFunc(string chatId, ChatViewModel chatViewModel)
        {
            _chatId = chatId;
            _chatviewModel = chatViewModel;
        }

        private string getChatId()
        {
            return _chatId;
        }

        private ChatViewModel getChatViewModel()
        {
            return _chatviewModel;
        }

        private TransHelper getTransHelper()
        {
            if (_transHelper == null)
            {
                _transHelper = new TransHelper();
            }
            return _transHelper;
        }
        /// <summary>
        /// 获取翻译按钮状态
        /// </summary>
        /// <returns></returns>
        public Task<bool> getIsTransOpen()
        {
            // The view model is captured on the calling thread; only the getIsTransOpen call runs
            // on the thread pool.
            ChatViewModel vm = getChatViewModel();
            return Task.Run(() =>
            {
                return vm.getIsTransOpen();
            });
        }

        /// <summary>
        /// Trims sourceTxt and returns string.Empty without translating when nothing is left;
        /// otherwise it sends one translation request whose direction depends on messageType.
        /// sourceTxt must not be null, since Trim is called on it directly.
        /// </summary>
        public async Task<string> getTransMessage(string sourceTxt,int messageType)
        {

            ChatViewModel? vm = getChatViewModel();

            // The page id and the other view-model values are read on the calling thread before
            // the work moves to the thread pool.
            string pageId = vm.getPageId();
            sourceTxt = sourceTxt.Trim();

            string retTxt = string.Empty;
            if (!string.IsNullOrEmpty(sourceTxt))
            {
                TransSourceInfo transInfo = new TransSourceInfo();
                transInfo.userid = vm.getUserId();
                transInfo.accountid = vm.getAccountId();
                transInfo.platform = vm.getPlatform();
                transInfo.chatid = getChatId();
                transInfo.pageid = pageId;
                transInfo.sourceText = sourceTxt;
                transInfo.messagetype = messageType;
                // Types 0 and 1 translate from the target language to the user's own language;
                // type 2 reverses this. Example: with self language A and target B, type 2 sends
                // source A and target B. Any other type leaves both language fields at
                // TransSourceInfo's defaults.
                switch (messageType)
                {
                    case 0:
                        transInfo.sourceLang = vm.getTargetLang();
                        transInfo.targetLang = vm.getSelfLang();
                        break;
                    case 1:
                        transInfo.sourceLang = vm.getTargetLang();
                        transInfo.targetLang = vm.getSelfLang();
                        break;
                    case 2:
                        transInfo.sourceLang = vm.getSelfLang();
                        transInfo.targetLang = vm.getTargetLang();
                        break;
                }


                return await Task<string>.Run(async () =>
                {
                    if(string.IsNullOrEmpty(transInfo.sourceText))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return await getTransHelper().getQuareTiaget(transInfo).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Batch translation always goes from the target language to the user's own language. Input
        /// and output are JSON strings, and "[]" is returned for blank input, an empty or null
        /// list, a null result or any exception.
        /// </summary>
        public async Task<string> getBatchTransMessageList(string sourceListJson)
        {
            // 在进入异步前先把 ViewModel 中的数据全部取出来，避免在线程池线程调用 UI
            var vm = getChatViewModel();
            string userId = vm.getUserId();
            string accountId = vm.getAccountId();
            string platform = vm.getPlatform();
            string pageId = vm.getPageId();
            string sourceLang = vm.getTargetLang();
            string targetLang = vm.getSelfLang();
            string chatId = getChatId();

            return await Task<string>.Run(async () =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(sourceListJson))
                    {
                        // 约定：sourceListJson 为空时返回空数组
                        return "[]";
                    }

                    // Malformed JSON throws here and is caught below, so it also yields "[]".
                    var items = JsonConvert.DeserializeObject<List<BatchTransMessageRequestItem>>(sourceListJson);
                    if (items == null || items.Count == 0)
                    {
                        return "[]";
                    }

                    var batchInfo = new TransBatchSourceInfo
                    {
                        userid = userId,
                        accountid = accountId,
                        platform = platform,
                        chatid = chatId,
                        pageid = pageId,
                        sourceItems = items,
                        sourceLang = sourceLang,
                        targetLang = targetLang
                    };

                    // 调用 TransHelper 批量翻译到目标语言
                    var resultJson = await getTransHelper().getBatchQuareTiaget(batchInfo).ConfigureAwait(false);
                    return resultJson ?? "[]";
                }
                catch (Exception ex)
                {
                    QiLog.error("getBatchTransMessageList is error: " + ex.Message);
                    return "[]";
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 设置页面键值
        /// </summary>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public Task setPageId(string pageId)
        {
            ChatViewModel vm = getChatViewModel();
            // Post only queues the update and the method returns a completed task at once. A read
            // right after awaiting this may still see the previous page id.
            Dispatcher.UIThread.Post(() => 
            {
                vm.setPageId(pageId);
            });

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public async Task<string> getUnixTime()
        {
            // DateTimeOffset.Now.ToUnixTimeSeconds() 方法返回的是自 1970-01-01T00:00:00Z 以来的秒数。
            long unixTimeSeconds = DateTimeOffset.Now.ToUnixTimeSeconds();
            // The method has no await, so it completes synchronously. Unix seconds do not depend
            // on the local offset, so using Now rather than UtcNow gives the same value, and two
            // calls within one second return the same string.
            return unixTimeSeconds.ToString();
        }
        
        /// <summary>
        /// 获取群组翻译状态
        /// </summary>
        /// <returns></returns>
        public Task<bool> getGroupTransStatus()
        {
            return Task.Run(() => 
            {
                return getChatViewModel().getGroupTransStatus();
            });
        }

        /// <summary>
        /// Comment button show hide information
        /// </summary>
        /// <returns></returns>
        public Task<bool> getCommentIsOpen()
        {
            return Task.Run(() =>
            {
                return getChatViewModel().getCommentIsOpen();
            });
        }
        public Task<string> getSendTransColor()
        {
            // Outgoing text uses the user's own language colour, and getReceiveTransColor uses the
            // target language colour.
            return Task.Run(() => 
            {
                return getChatViewModel().getSelfLangColor();
            });
        }
        
        public Task<string> getReceiveTransColor()
        {
            return Task.Run(() =>
            {
                return getChatViewModel().getTargetLangColor();
            });
        }

        /// <summary>
        /// 设置提示信息
        /// </summary>
        /// <param name="tipsText"></param>
        /// <returns></returns>
        public Task setTabTipsText(string tipsText)
        {
            ChatViewModel vm = getChatViewModel();
            // Fire-and-forget like setPageId: the returned task does not wait for the tips text to
            // be applied.
            Dispatcher.UIThread.Post(() => 
            {
                vm.setTabTipsText(tipsText);
            });
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// 设置备注信息
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public async Task setCommentInfo(string userCode)
        {
            // Unlike setPageId and setTabTipsText, this awaits InvokeAsync, so the caller's task
            // completes only after the note has been set on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() => 
            {
                ChatViewModel vm = getChatViewModel();
                vm.setCommentInfo(userCode);
            });
            
        }

        /// <summary>
        /// 获取备注信息
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public Task<string> getCommentInfo(string userCode)
        {
            // The view-model lookup runs on a thread-pool thread, not the UI thread.
            return Task.Run(() =>
            {
                ChatViewModel vm = getChatViewModel();
                return vm.getCommentInfo(userCode);

            });
        }
    }
}
