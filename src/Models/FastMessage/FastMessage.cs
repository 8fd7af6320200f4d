/*
 * Stores per-user quick-reply messages (code, title, text), scoped by a uid column, in the
 * tbl_message table. validFastInfo and saveFastInfo form the add and edit path, and loadExcel
 * feeds spreadsheet rows through that same pair, so imported rows obey the same uniqueness rule.
 * getGridInfo serves a filtered, paged list and getInfo a single record. delInfo removes rows by
 * id, but only rows owned by the given uid. getOutItems and the fast-send settings file both look
 * up the active account through Curruser, so they depend on a login having been saved. The classes
 * after the helper are plain transfer objects for these calls.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.TransControls.Chat;

namespace RalmeRo.Models.FastMessage
{
    internal class FastMessageHelper
    {
        /// <summary>
        /// Built on first use by getDbUtil; only inserts need it, to obtain a new message_id.
        /// </summary>
        private DbUtil? _dbUtil;

        private DbUtil getDbUtil()
        {
            if (this._dbUtil == null) this._dbUtil = new DbUtil();
            return this._dbUtil;
        }

        public FastMessageHelper() { }
        
        /// <summary>
        /// 检查快速信息的数据是否有效
        /// 1、必须存在 message_uid
        /// 2、同一 message_uid 下的标题必须唯一
        /// </summary>
        /// <param name="info">快速信息</param>
        /// <returns></returns>
        public bool validFastInfo(FastMessageInfo info)
        {
            bool isvalid = true;
            // An empty uid fails at once, with no database query.
            if (string.IsNullOrEmpty(info.message_uid))
            {
                // 必须存在uid
                isvalid = false;
            }

            //查询 message_title 是否唯一
            if (isvalid)
            {
                // An empty title skips the uniqueness query, so a record with a uid and a blank
                // title counts as valid.
                if(!string.IsNullOrEmpty(info.message_title))
                {
                    using (FastMessageContext context = new FastMessageContext())
                    {
                        //根据标题+uid 判断是否存在当前的数据记录
                        var queryer = context.tbl_message.AsNoTracking()
                            .Where(t => (t.message_title.ToLower() == info.message_title.ToLower()
                            && t.message_uid == info.message_uid));
                        // Titles are compared in lower case within one uid. When editing, the
                        // record's own id is excluded: with an existing "Hello" at id 5, a new
                        // record titled "hello" (id 0) finds one match and fails, while saving id
                        // 5 as "hello" finds none and passes.
                        if (info.message_id > 0) queryer = queryer.Where(t => t.message_id != info.message_id);
                        if (queryer.Count() > 0) isvalid = false;
                    }
                }
            }

            return isvalid;
        }

        /// <summary>
        /// 保存更新FASTmESSAGE
        /// </summary>
        /// <param name="info">message 更新的记录</param>
        /// <returns>bool 成功 or 失败</returns>
        public bool saveFastInfo(FastMessageInfo info)
        {
            try
            {
                bool isSuccess = false;
                // An id of zero or less means insert. Only the insert path sets message_uid, so an
                // update never changes the owner.
                if (info.message_id <= 0)
                {
                    //执行insert语句
                    using (FastMessageContext context = new FastMessageContext())
                    {
                        var entity = new FastMessageEntity();

                        entity.message_id = getDbUtil().buildNewId();
                        entity.message_uid = info.message_uid;
                        entity.message_code = info.message_code;
                        entity.message_title = info.message_title;
                        entity.message_text = info.message_text;
                        context.Add(entity);

                        // Success means SaveChanges reported at least one affected row.
                        if (context.SaveChanges() > 0) isSuccess = true;
                    }
                }
                else
                {
                    //执行Update
                    using (FastMessageContext context = new FastMessageContext())
                    {
                        // Find looks up by primary key; an unknown id leaves isSuccess false
                        // without throwing.
                        var entity = context.tbl_message.Find(info.message_id);
                        if(entity != null)
                        {
                            entity.message_code = info.message_code;
                            entity.message_title = info.message_title;
                            entity.message_text = info.message_text;
                            context.Update(entity);

                            if (context.SaveChanges() > 0) isSuccess = true;
                        }
                    }
                }
                return isSuccess;
            }
            catch (Exception e)
            {
                // Any exception is logged and returned as false, just like a missing record.
                QiLog.error(e, "save FastMessage error!");
                return false;
            }
        }

        /// <summary>
        /// 显示gridview 右侧的所有favorites 
        /// </summary>
        /// <param name="request">查询请求，含对应的UID</param>
        /// <returns></returns>
        public FastMessageGridInfo getGridInfo(FastMessageGridRequest request)
        {
            string uId = request.message_uid;
            string searchKey = request.searchkey;
            int pagesize = request.pagesize;
            int pageno = request.pageno;
            // Out-of-range paging is normalised: a page below 1 becomes 1, and a size of zero or
            // less becomes 50 instead of the request default of 30. Example: page 3 with size 30
            // skips 60 rows.
            if (pageno <= 1) pageno = 1;
            if (pagesize <= 0) pagesize = 50;
            int skipno = ((pageno - 1) * pagesize);
            FastMessageGridInfo info = new FastMessageGridInfo();

            using (FastMessageContext context = new FastMessageContext())
            {
                //定义查询对象
                var queryer = context.tbl_message.AsNoTracking()
                    .Where(t => t.message_uid == uId);

                if (!string.IsNullOrEmpty(searchKey))
                {
                    // The search key matches code or title without regard to case; message_text is
                    // not searched.
                    queryer = queryer.Where(
                            t => t.message_code.ToLower().Contains(searchKey.ToLower())
                            || t.message_title.ToLower().Contains(searchKey.ToLower()));

                }

                // The count is taken after the uid and search filters but before paging, so it is
                // the total number of matches.
                int count = queryer.Count();
                //计算总页数
                int totalPage = (int)Math.Ceiling((decimal)count / pagesize);
                // Example: 61 matches at size 30 gives 61/30 = 2.03, rounded up to 3 pages. Zero
                // matches gives 0, which is raised to 1 so the grid always reports at least one
                // page.
                if (totalPage <= 0) totalPage = 1;

                //实施查询操作
                var items = queryer.OrderBy(t => t.message_code).ThenByDescending(t => t.message_id)
                    .Skip(skipno).Take(pagesize).ToList();
                // Rows come ordered by code, then by newest id, so Skip and Take return a stable
                // page even when codes repeat.
                List<FastMessageItemInfo> objItems = new List<FastMessageItemInfo>();
                foreach (var item in items)
                {
                    FastMessageItemInfo itemInfo = new FastMessageItemInfo();
                    itemInfo.message_id = item.message_id;
                    itemInfo.message_code = item.message_code;
                    itemInfo.message_title = item.message_title;
                    itemInfo.message_text = item.message_text;
                    objItems.Add(itemInfo);
                }
                info.items = objItems;
                info.count = count;
                info.totalpage = totalPage;
            }
            return info;
        }
        
        /// <summary>
        /// 取得快速信息的详细记录
        /// </summary>
        /// <param name="messageId">记录ID</param>
        /// <returns></returns>
        public FastMessageInfo getInfo(long messageId)
        {
            // An unknown id returns an empty object with message_id 0, which saveFastInfo would
            // treat as a new record.
            FastMessageInfo info = new FastMessageInfo();
            using (FastMessageContext context = new FastMessageContext())
            {
                var item = context.tbl_message.Find(messageId);
                if(item != null)
                {
                    info.message_id = item.message_id;
                    info.message_uid = item.message_uid;
                    info.message_code = item.message_code;
                    info.message_title = item.message_title;
                    info.message_text = item.message_text;
                }
            }
            return info;
        }

        /// <summary>
        /// 删除 FastMessage 记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool delInfo(List<long> ids, string uId)
        {
            bool isSuccess = false;
            using (FastMessageContext context = new FastMessageContext())
            {
                // ExecuteDelete issues one bulk delete without loading entities or calling
                // SaveChanges. Only ids owned by uId are removed; an empty list or a foreign id
                // gives false.
                if (context.tbl_message.Where(t => ids.Contains(t.message_id)
                    && t.message_uid == uId).ExecuteDelete() > 0)
                    isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// Imports the first worksheet. Row 0 is skipped as a header; the first cell becomes the
        /// title, with a code from QiUtil.getPinyinFirst, and the second becomes the text. The
        /// result is true if at least one row was saved. Exceptions from opening or reading the
        /// file are not caught here.
        /// </summary>
        public bool loadExcel(string excelPath, string uId)
        {
            bool isSuccess = false;
            using (SpreadsheetDocument sheetDocument = SpreadsheetDocument.Open(excelPath, false))
            {
                //获取工作页对象
                WorkbookPart? workbookPart = sheetDocument.WorkbookPart;
                SheetData sheetData = workbookPart.WorksheetParts.ElementAt(0).Worksheet.Elements<SheetData>().First();
                SharedStringTablePart? sstrPart = workbookPart.SharedStringTablePart;

                bool isbreak = false;
                int row_index = 0;
                foreach (Row row in sheetData.Elements<Row>())
                {
                    // Once a row has ended the import, no later row is read.
                    if (isbreak) break;
                    if (row_index > 0)
                    {
                        int cel_index = 0;
                        string leftCode = string.Empty;
                        string colTitle = string.Empty;
                        string colText = string.Empty;

                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            // Cells missing from the XML are not enumerated, so positions count
                            // present cells, not column letters. A present but valueless first
                            // cell is passed over, and the next cell is then taken as the text
                            // with an empty title, so nothing is saved. A valueless cell in any
                            // later position stops the whole import.
                            if (cell.CellValue == null && cell.InlineString == null)
                            {
                                if (cel_index == 0)
                                {
                                    cel_index++;
                                    continue;
                                }
                                else
                                {
                                    isbreak = true;
                                    break;
                                }
                            }
                            
                            // Only the first two cells are used. After them cel_index stays at 2,
                            // but a later present-but-empty cell still triggers the stop above.
                            if (cel_index < 2)
                            {
                                //获取一格数据
                                string cellValue = (cell.CellValue?.Text ?? cell.InlineString!.InnerText).Trim();

                                //数据来自 字符串列表中的数据
                                if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                                {
                                    // Only a shared-string cell holds an index into the table.
                                    cellValue = sstrPart.SharedStringTable.ElementAt(Convert.ToInt32(cell.CellValue.Text)).FirstChild.InnerText.Trim();
                                }

                                // Case 0 only remembers the title and its code; the save happens
                                // in case 1, once both values are known for the row.
                                switch (cel_index)
                                {
                                    case 0:
                                        colTitle = cellValue;
                                        leftCode = QiUtil.getPinyinFirst(cellValue, 10);
                                        break;

                                    case 1:
                                        colText = cellValue;
                                        // colTitle、colText 已经完备，应该可以建立执行语句了
                                        if (!string.IsNullOrEmpty(colTitle) && !string.IsNullOrEmpty(colText))
                                        {
                                            FastMessageInfo info = new FastMessageInfo();
                                            info.message_code = leftCode;
                                            info.message_title = colTitle;
                                            info.message_uid = uId;
                                            info.message_text = colText;
                                            // A title that already exists for this uid fails
                                            // validation, so importing the same sheet again adds
                                            // no rows.
                                            if (validFastInfo(info))
                                            {
                                                if (saveFastInfo(info)) isSuccess = true;
                                            }
                                            
                                        }
                                        break;
                                }
                                cel_index++;
                            }
                        }
                    }
                    row_index++;
                }
            }
            // Rows that fail validation or saving are skipped silently; only the overall "any
            // saved" flag is reported.
            return isSuccess;
        }

        /// <summary>
        /// 增加一个 快速发送的 设置函数
        /// </summary>
        /// <returns></returns>
        public FastMessageSetInfo getFastMessageSetInfo()
        {
            // A missing or empty settings file is created with the all-false defaults, so later
            // reads find a file.
            try
            {
                FastMessageSetInfo info = new FastMessageSetInfo();
                string setPath = getFastMessageSetPath();
                if (System.IO.File.Exists(setPath))
                {
                    string setJson = System.IO.File.ReadAllText(setPath);
                    if (string.IsNullOrEmpty(setJson))
                    {
                        setFastMessageSetInfo(info);
                    }
                    else
                    {
                        info = JsonConvert.DeserializeObject<FastMessageSetInfo>(setJson);
                    }
                }
                else
                {
                    setFastMessageSetInfo(info);
                }

                return info;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getFastMessageSetInfo is error!return default info!");
                // On any error the defaults are returned without being written to disk.
                return new FastMessageSetInfo();
            }

        }

        /// <summary>
        /// 保存快速设置操作到 文件节点
        /// </summary>
        /// <param name="info"></param>
        public void setFastMessageSetInfo(FastMessageSetInfo info)
        {
            try
            {
                string setJson = JsonConvert.SerializeObject(info);

                string setPath = getFastMessageSetPath();

                // The whole file is replaced with the serialised settings.
                System.IO.File.WriteAllText(setPath, setJson);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "setFastMessageSetInfo error!");
            }
        }

        /// <summary>
        /// 获取当前登入者对应的 json文件节点
        /// </summary>
        /// <returns></returns>
        private string getFastMessageSetPath()
        {
            Curruser curruser = new Curruser();
            // The folder comes from the active account's uid, so each account has its own
            // fastset.json.
            return QiUtil.getUserSelfJsonPath(curruser.getActiveCurrUser().curruser_uid) + "/fastset.json";
        }

        /// <summary>
        /// 输出外送对象，用于 操作区的 返回
        /// </summary>
        /// <returns></returns>
        public List<FastSendOutItem> getOutItems()
        {
            Curruser curruser = new Curruser();
            string uId = curruser.getActiveCurrUser().curruser_uid;

            List<FastSendOutItem> items = new List<FastSendOutItem>();

            using(FastMessageContext context = new FastMessageContext())
            {
                // All of the active user's rows are returned, with no paging or search, ordered by
                // code. The code is carried into the Pinyin field.
                foreach (var item in context.tbl_message.AsNoTracking()
                    .Where(t => t.message_uid == uId)
                    .OrderBy(t => t.message_code).ToList())
                {
                    FastSendOutItem outItem = new FastSendOutItem();

                    outItem.Pinyin = item.message_code;
                    outItem.Title = item.message_title;
                    outItem.Text = item.message_text;
                    items.Add(outItem);
                }
            }

            return items;
        }

    }

    /// <summary>
    /// 快速信息记录
    /// </summary>
    public class FastMessageInfo
    {
        /// <summary>
        /// saveFastInfo treats an id of zero or less as a new record and anything larger as an
        /// update of that row.
        /// </summary>
        public long message_id { get; set; }
        public string message_uid { get; set; } = string.Empty;
        public string message_code { get; set; } = string.Empty;
        public string message_title { get; set; } = string.Empty;
        public string message_text { get; set; } = string.Empty;
    }

    /// <summary>
    /// 快速信息列表的查询请求
    /// </summary>
    public class FastMessageGridRequest
    {
        /// <summary>
        /// getGridInfo replaces a pagesize of zero or less with 50 and a pageno below 1 with 1.
        /// </summary>
        public string message_uid { get; set; } = string.Empty;
        public string searchkey { get; set; } = string.Empty;
        public int pagesize { get; set; } = 30;
        public int pageno { get; set; } = 1;
    }

    /// <summary>
    /// 快速信息列表的输出对象
    /// </summary>
    public class FastMessageGridInfo
    {
        /// <summary>
        /// count is the total number of filtered matches across all pages; totalpage is at least 1.
        /// </summary>
        public int count { get; set; }
        public int totalpage { get; set; }
        public List<FastMessageItemInfo> items { get; set; } = new List<FastMessageItemInfo>();
    }

    /// <summary>
    /// 快速信息列表的行对象
    /// </summary>
    public class FastMessageItemInfo
    {
        /// <summary>
        /// Same fields as FastMessageInfo without the owner uid, because a grid row is always read
        /// within one uid.
        /// </summary>
        public long message_id { get; set; }
        public string message_code { get; set; } = string.Empty;
        public string message_title { get; set; } = string.Empty;
        public string message_text { get; set; } = string.Empty;
    }

    /// <summary>
    /// 快速发送的设置
    /// </summary>
    public class FastMessageSetInfo
    {
        /// <summary>
        /// All three flags default to false, and these defaults are what getFastMessageSetInfo
        /// writes when no settings file exists.
        /// </summary>
        public bool isShowCode { get; set; }
        public bool sendIsApply { get; set; }
        public bool sendIsClose { get; set; }
    }
}
