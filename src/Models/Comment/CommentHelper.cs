/*
 * Manages customer comments stored per user, chat and customer code. searchQuery builds the
 * user-scoped filter that both the paged list and the Excel export start from. toItem turns each
 * entity into the string-based item used by the UI and JSON. The save path looks a record up by
 * id, or by chat plus customer code, before inserting or updating. Chat renames are propagated
 * with a bulk update, deletes run as a bulk delete, and the export writes one sheet of
 * inline-string cells.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Comment
{
    /// <summary>
    /// 客户备注：按聊天(comment_chatset)与客户编号保存，列表搜索分页、删除、导出 Excel
    /// </summary>
    internal class CommentHelper
    {
        /// <summary>
        /// Created on first use by getDbUtil and reused for new comment ids.
        /// </summary>
        private DbUtil? _dbUtil;

        private DbUtil getDbUtil()
        {
            return _dbUtil ?? (_dbUtil = new DbUtil());
        }

        /// <summary>
        /// Ids and status become strings and the update time is formatted to the second, so callers
        /// parse them back when saving.
        /// </summary>
        private static CommentSearchItem toItem(CommentEntity e)
        {
            return new CommentSearchItem
            {
                comment_id = e.comment_id.ToString(),
                comment_chatset = e.comment_chatset.ToString(),
                comment_chatsetname = e.comment_chatsetname,
                comment_usercode = e.comment_usercode,
                comment_name = e.comment_name,
                comment_phone = e.comment_phone,
                comment_status = e.comment_status.ToString(),
                comment_tags = e.comment_tags,
                comment_updatetime = e.comment_updatetime.ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        private IQueryable<CommentEntity> searchQuery(CommentContext ctx, string uId, string searchKey)
        {
            // Every search starts limited to the given user's comments.
            var query = ctx.tbl_comment.AsNoTracking().Where(t => t.comment_uid == uId);
            if (!string.IsNullOrEmpty(searchKey))
            {
                // The key is trimmed and lower-cased once. Code, name, tags and chat name are
                // lower-cased in the query too, so matching on them ignores case, while the phone
                // is matched as typed.
                string key = searchKey.Trim().ToLower();
                query = query.Where(t => t.comment_usercode.ToLower().Contains(key)
                    || t.comment_name.ToLower().Contains(key)
                    || t.comment_phone.Contains(key)
                    || t.comment_tags.ToLower().Contains(key)
                    || t.comment_chatsetname.ToLower().Contains(key));
            }
            return query;
        }

        /// <summary>
        /// 搜索分页：页码限定在 1..总页数（没有记录时总页数为 1），每页条数不大于 0 时为 30
        /// </summary>
        public CommentSearchResult getSearchResult(CommentSearchInfo info)
        {
            CommentSearchResult result = new CommentSearchResult();
            try
            {
                int pageSize = info.pageSize > 0 ? info.pageSize : 30;
                using (CommentContext ctx = new CommentContext())
                {
                    var query = searchQuery(ctx, info.uId, info.searchKey);
                    int count = query.Count();
                    // Example: 65 matches at 30 per page gives ceil(65/30) = 3 pages; 0 matches
                    // still gives 1 page.
                    int countPage = Math.Max(1, (int)Math.Ceiling((decimal)count / pageSize));
                    // Example: a requested page of 5 with 3 pages becomes 3, and 0 or a negative
                    // page becomes 1, so the skip below is never negative.
                    int currPage = Math.Min(Math.Max(info.currPage, 1), countPage);

                    // Newest update comes first, with the id as a tie-break so paging stays stable
                    // between equal times; page 3 of size 30 skips 60 rows. ToList runs the query
                    // before toItem maps the rows in memory.
                    result.items = query.OrderByDescending(t => t.comment_updatetime).ThenByDescending(t => t.comment_id)
                        .Skip((currPage - 1) * pageSize).Take(pageSize).ToList().Select(toItem).ToList();
                    result.countItems = count;
                    result.countPage = countPage;
                    result.currPage = currPage;
                }
            }
            catch (Exception ex)
            {
                // On error the default result is returned: no items, page 1 of 1.
                QiLog.error(ex, "getSearchResult error!");
            }
            return result;
        }

        /// <summary>
        /// 按Id取得备注，没有时返回空对象
        /// </summary>
        public CommentSearchItem getCommentInfo(long commentId)
        {
            using (CommentContext ctx = new CommentContext())
            {
                var e = ctx.tbl_comment.Find(commentId);
                return e == null ? new CommentSearchItem() : toItem(e);
            }
        }

        /// <summary>
        /// 按聊天与客户编号取得备注，没有时返回只含聊天与编号的新对象
        /// </summary>
        public CommentSearchItem getCommentInfo(string uId, string userCode, long chatsetId)
        {
            using (CommentContext ctx = new CommentContext())
            {
                var e = ctx.tbl_comment.AsNoTracking().Where(t => t.comment_uid == uId
                    && t.comment_usercode == userCode && t.comment_chatset == chatsetId).FirstOrDefault();
                if (e != null) return toItem(e);
            }
            // The returned item has an empty comment_id, which getCommentJson and saveCommentInfo
            // read as meaning no stored comment.
            return new CommentSearchItem { comment_chatset = chatsetId.ToString(), comment_usercode = userCode };
        }

        /// <summary>
        /// 聊天页面用：备注的 JSON，没有备注时为空串
        /// </summary>
        public string getCommentJson(string uId, string userCode, long chatsetId)
        {
            try
            {
                var item = getCommentInfo(uId, userCode, chatsetId);
                // An empty comment_id means no stored comment, so the page gets an empty string
                // rather than the JSON of a blank item.
                if (string.IsNullOrEmpty(item.comment_id)) return string.Empty;
                return JsonConvert.SerializeObject(item);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getCommentJson error!");
                return string.Empty;
            }
        }

        /// <summary>
        /// 保存备注：comment_id 为空时按聊天+客户编号新增（已存在则更新），否则更新该记录
        /// </summary>
        public bool saveCommentInfo(string uId, CommentSearchItem info)
        {
            try
            {
                // A non-numeric chat id throws here and ends in the catch, returning false.
                long chatsetId = long.Parse(info.comment_chatset);
                using (CommentContext ctx = new CommentContext())
                {
                    CommentEntity? e = null;
                    if (!string.IsNullOrEmpty(info.comment_id))
                    {
                        e = ctx.tbl_comment.Find(long.Parse(info.comment_id));
                        // A record owned by another user is treated like a missing one, and
                        // nothing is saved.
                        if (e == null || e.comment_uid != uId) return false;
                    }
                    else
                    {
                        // Without an id, an existing comment for the same user, chat and customer
                        // code is updated, so repeated saves of a new item reuse that record.
                        e = ctx.tbl_comment.Where(t => t.comment_uid == uId && t.comment_usercode == info.comment_usercode
                            && t.comment_chatset == chatsetId).FirstOrDefault();
                    }
                    if (e == null)
                    {
                        // Chat and customer code are set only on a new record; an existing record
                        // keeps its own even if the item carries other values.
                        e = new CommentEntity { comment_id = getDbUtil().buildNewId(), comment_uid = uId, comment_chatset = chatsetId, comment_usercode = info.comment_usercode };
                        using (ChatsetContext chatCtx = new ChatsetContext())
                        {
                            // The chat title is copied once at creation and is empty when the chat
                            // is not found; updateChatsetName keeps it in step afterwards.
                            e.comment_chatsetname = chatCtx.tbl_chatset.Find(chatsetId)?.chatset_title ?? string.Empty;
                        }
                        ctx.Add(e);
                    }
                    e.comment_name = info.comment_name;
                    e.comment_phone = info.comment_phone;
                    // A status that does not parse as an integer, such as an empty string, is
                    // stored as 0.
                    e.comment_status = int.TryParse(info.comment_status, out int status) ? status : 0;
                    e.comment_tags = info.comment_tags;
                    e.comment_updatetime = DateTime.Now;
                    // The update time always changes, so a save that finds the record returns true
                    // even when no other field differs.
                    return ctx.SaveChanges() > 0;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveCommentInfo error!");
                return false;
            }
        }

        /// <summary>
        /// Deletes all listed ids in one statement without loading them. Returns true when at least
        /// one row was removed, so an empty list gives false.
        /// </summary>
        public bool delComments(List<long> ids)
        {
            try
            {
                using (CommentContext ctx = new CommentContext())
                {
                    return ctx.tbl_comment.Where(t => ids.Contains(t.comment_id)).ExecuteDelete() > 0;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "delComments error!");
                return false;
            }
        }

        /// <summary>
        /// 聊天改名后，同步其备注上的聊天名称
        /// </summary>
        public int updateChatsetName(long chatsetId, string uId, string chatsetName)
        {
            try
            {
                using (CommentContext ctx = new CommentContext())
                {
                    // The bulk update runs in the database and returns the number of comments
                    // renamed; errors give 0.
                    return ctx.tbl_comment.Where(t => t.comment_chatset == chatsetId && t.comment_uid == uId)
                        .ExecuteUpdate(s => s.SetProperty(t => t.comment_chatsetname, chatsetName));
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "updateChatsetName error!");
                return 0;
            }
        }

        /// <summary>
        /// 导出备注到 .xlsx；isAll 为 false 时按所选Id、时间、状态与关键词筛选
        /// </summary>
        public bool exportExcel(CommentExportInfo info, string? fileName)
        {
            try
            {
                // Without a file name there is no export and no database query.
                if (string.IsNullOrEmpty(fileName)) return false;
                List<CommentSearchItem> items;
                using (CommentContext ctx = new CommentContext())
                {
                    // With isAll set, the search key and all the filters below are skipped, so all
                    // of the user's comments are exported.
                    var query = searchQuery(ctx, info.uId, info.isAll ? string.Empty : info.searchKey);
                    if (!info.isAll)
                    {
                        // Each filter applies only when given: an empty id or status list, or
                        // DateTime.MinValue as a time, leaves that condition open. Both time
                        // bounds are inclusive.
                        if (info.commentItems != null && info.commentItems.Count > 0) query = query.Where(t => info.commentItems.Contains(t.comment_id));
                        if (info.startTime > DateTime.MinValue) query = query.Where(t => t.comment_updatetime >= info.startTime);
                        if (info.endTime > DateTime.MinValue) query = query.Where(t => t.comment_updatetime <= info.endTime);
                        if (info.statusItems != null && info.statusItems.Count > 0) query = query.Where(t => info.statusItems.Contains(t.comment_status));
                    }
                    // Export order is newest update first.
                    items = query.OrderByDescending(t => t.comment_updatetime).ToList().Select(toItem).ToList();
                }

                using (SpreadsheetDocument doc = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbookPart = doc.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    WorksheetPart sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    sheetPart.Worksheet = new Worksheet(sheetData);
                    // One sheet is registered in the workbook and linked to the worksheet part by
                    // its relationship id.
                    workbookPart.Workbook.AppendChild(new Sheets()).AppendChild(new Sheet
                    {
                        Id = workbookPart.GetIdOfPart(sheetPart),
                        SheetId = 1,
                        Name = "客户信息"
                    });

                    // The header row comes first; each data row below has the same seven columns
                    // in the same order.
                    sheetData.AppendChild(buildRow("聊天", "客户编号", "姓名", "电话", "状态", "标签", "更新时间"));
                    foreach (var item in items)
                    {
                        sheetData.AppendChild(buildRow(item.comment_chatsetname, item.comment_usercode, item.comment_name,
                            item.comment_phone, item.comment_status, item.comment_tags, item.comment_updatetime));
                    }
                    workbookPart.Workbook.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "exportExcel error!");
                return false;
            }
        }

        private static Row buildRow(params string[] values)
        {
            Row row = new Row();
            foreach (string value in values)
            {
                // Cells are inline strings, so no shared-string table is needed; a null value
                // becomes empty cell text.
                row.AppendChild(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value ?? string.Empty)) });
            }
            return row;
        }
    }

    /// <summary>
    /// 备注列表的搜索条件
    /// </summary>
    public class CommentSearchInfo
    {
        public string uId { get; set; } = string.Empty;
        /// <summary>
        /// 列表总是该用户的全部备注
        /// </summary>
        public bool isAll { get; set; }
        /// <summary>
        /// The defaults of 30 per page and page 1 match what getSearchResult falls back to.
        /// </summary>
        public int pageSize { get; set; } = 30;
        public int currPage { get; set; } = 1;
        public string searchKey { get; set; } = string.Empty;
    }

    /// <summary>
    /// 备注列表的搜索结果
    /// </summary>
    public class CommentSearchResult
    {
        public List<CommentSearchItem> items { get; set; } = new List<CommentSearchItem>();
        /// <summary>
        /// Page counts start at 1, as getSearchResult reports for an empty list.
        /// </summary>
        public int currPage { get; set; } = 1;
        public int countPage { get; set; } = 1;
        public int countItems { get; set; }
    }
}
