/*
 * Reads and saves each user's retention days. getMembersetInfo creates a default row the first
 * time a user is read. saveMembersetInfo calls it before updating, so an update always targets an
 * existing row. Database errors are logged. A read then falls back to an unsaved object holding
 * the defaults, and a save returns false.
 */
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data
{
    /// <summary>
    /// 会员设置：聊天记录与翻译缓存的保留天数
    /// </summary>
    internal class MemberSet
    {
        public const int DEFAULT_CACHEDAYS = 30;
        public const int DEFAULT_TRCACHEDAYS = 30;

        /// <summary>
        /// 取得用户的设置，没有时建立缺省记录
        /// </summary>
        public MemberSetEntity getMembersetInfo(string uid)
        {
            try
            {
                using (MemberSetContext ctx = new MemberSetContext())
                {
                    // Find looks up the row by the primary key uid.
                    var info = ctx.tbl_memberset.Find(uid);
                    if (info == null)
                    {
                        info = new MemberSetEntity
                        {
                            memberset_uid = uid,
                            memberset_cachedays = DEFAULT_CACHEDAYS,
                            memberset_trcachedays = DEFAULT_TRCACHEDAYS,
                            memberset_updatetime = DateTime.Now
                        };
                        // The default row is stored now, so later reads and updates find it.
                        ctx.Add(info);
                        ctx.SaveChanges();
                    }
                    return info;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getMembersetInfo(" + uid + ") error!");
                // This returned object is never saved, but callers still get the default 30 days
                // for both values.
                return new MemberSetEntity { memberset_uid = uid, memberset_cachedays = DEFAULT_CACHEDAYS, memberset_trcachedays = DEFAULT_TRCACHEDAYS };
            }
        }

        /// <summary>
        /// 保存缓存天数
        /// </summary>
        public bool saveMembersetInfo(MemberSetEntity info)
        {
            try
            {
                // This call makes sure the row exists. Update marks the entity as modified, and
                // updating a missing row would affect zero rows and throw.
                getMembersetInfo(info.memberset_uid);
                using (MemberSetContext ctx = new MemberSetContext())
                {
                    info.memberset_updatetime = DateTime.Now;
                    ctx.Update(info);
                    // The method returns true when at least one row was written.
                    return ctx.SaveChanges() > 0;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveMembersetInfo(" + info.memberset_uid + ") error!");
                return false;
            }
        }
    }
}
