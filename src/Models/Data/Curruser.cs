/*
 * Tracks the logged-in account in two places: a database table, and a session JSON file that
 * mirrors the row last saved by saveLoginUser. getActiveCurrUser reads the JSON file first and
 * queries the table only when that file is missing or empty. saveLoginUser clears every active
 * flag, upserts the account's row, and then rewrites the JSON, while logout clears the flags and
 * deletes the JSON. A separate remind file holds the remembered username and, when requested, an
 * AES-encrypted password for the login form. Both file paths and the DbUtil helper are built on
 * first use and cached on the instance.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalmeRo.Models;
using RalmeRo.Models.Api.Member;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data
{
    internal class Curruser
    {
        /// <summary>
        /// Created only when getDbUtil is first called, which happens only when saveLoginUser has
        /// to insert a new row.
        /// </summary>
        private DbUtil? _dbUtil;
        /// <summary>
        /// Both paths sit in the same user JSON directory and differ only by file-name constant; an
        /// empty cached value makes the getter rebuild it.
        /// </summary>
        private string? _curruserJsonFilePath;
        private string? _curruserRemindFilePath;

        public Curruser() { }
        private DbUtil getDbUtil()
        {
            if (_dbUtil == null)
            {
                _dbUtil = new DbUtil();
            }
            return _dbUtil;
        }

        private string getCurruserJsonFilePath()
        {
            if (string.IsNullOrEmpty(_curruserJsonFilePath))
            {
                _curruserJsonFilePath = QiUtil.getUserJsonDir() + "/" + QiGlobal.CURRUSERJSON;
            }
            return _curruserJsonFilePath;
        }
        private string getRemindJsonFilePath()
        {
            if (string.IsNullOrEmpty(_curruserRemindFilePath))
            {
                _curruserRemindFilePath = QiUtil.getUserJsonDir() + "/" + QiGlobal.CURRREMINDJSON;
            }
            return _curruserRemindFilePath;
        }

        /// <summary>
        /// 输出当前数据
        /// </summary>
        /// <returns></returns>
        public CurruserEntity? getActiveCurrUser()
        {
            try
            {
                CurruserEntity? curruser = null;
                // readJson returns an empty string when the file does not exist, so a missing file
                // and an empty file both take the database branch.
                string accountJson = readJson();
                //判断信息的有效性，如果为空，则从数据库中读取，如果不为空，则直接返回转换后的对象
                if (string.IsNullOrEmpty(accountJson))
                {
                    //读取数据库记录
                    using (CurruserContext context = new CurruserContext())
                    {
                        // The fallback keeps only active rows whose expiry is still ahead of the
                        // local clock and takes the highest id; with no match the result is null.
                        // The JSON branch below applies no such expiry filter and returns whatever
                        // was last written.
                        curruser = context.tbl_curruser.AsNoTracking()
                            .Where(t => t.curruser_isactive == true && t.curruser_expires > DateTime.Now)
                            .OrderByDescending(t => t.curruser_id).FirstOrDefault();
                    }

                }
                else
                {
                    //直接通过JSON获取
                    curruser = JsonConvert.DeserializeObject<CurruserEntity>(accountJson);
                }

                return curruser;
            }
            catch (Exception ex)
            {
                // Any failure in reading, deserializing or querying is logged and reported as
                // null, the same value a logged-out state gives.
                QiLog.error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 保存登录成功的账号：本账号记录设为活动，其余设为非活动，并写入会话JSON
        /// </summary>
        /// <param name="login"></param>
        public void saveLoginUser(MemberLoginResponse login)
        {
            try
            {
                using (CurruserContext context = new CurruserContext())
                {
                    // Every active flag is cleared on the same tracked context before the chosen
                    // row is set active, so one SaveChanges writes both changes together.
                    foreach (CurruserEntity row in context.tbl_curruser.Where(t => t.curruser_isactive == true))
                    {
                        row.curruser_isactive = false;
                    }
                    // The lookup is by uid, so a repeat login updates the existing row; only a
                    // first login inserts a row with an id from DbUtil.
                    CurruserEntity? user = context.tbl_curruser.FirstOrDefault(t => t.curruser_uid == login.uid);
                    if (user == null)
                    {
                        user = new CurruserEntity { curruser_id = getDbUtil().buildNewId(), curruser_uid = login.uid };
                        context.tbl_curruser.Add(user);
                    }
                    user.curruser_token = login.token;
                    user.curruser_name = login.name;
                    user.curruser_issub = login.issub;
                    user.curruser_isactive = true;
                    user.curruser_expires = login.expires;
                    context.SaveChanges();
                    // The JSON is written only after SaveChanges succeeds; if the save throws, the
                    // previous session file stays in place and the next getActiveCurrUser still
                    // returns it.
                    writeJson(JsonConvert.SerializeObject(user));
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller is not told the login was
                // not stored.
                QiLog.error(ex, "saveLoginUser(" + login.uid + ") error!");
            }
        }

        /// <summary>
        /// 退出登录：全部账号设为非活动，删除会话JSON
        /// </summary>
        public void logout()
        {
            try
            {
                using (CurruserContext context = new CurruserContext())
                {
                    foreach (CurruserEntity row in context.tbl_curruser.Where(t => t.curruser_isactive == true))
                    {
                        row.curruser_isactive = false;
                    }
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "logout() error!");
            }
            // This runs outside the try, so the session file is removed even when the database
            // update failed; an IO error here reaches the caller.
            removeJson();
        }

        #region 用户登入的记忆账号与密码操作

        /// <summary>
        /// 把记忆的用户名密码 保存到文本节点
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void setRemindInfo(bool isRemind, string username, string password)
        {
            try
            {
                string setPath = getRemindJsonFilePath();
                //首先删除本节点
                if (System.IO.File.Exists(setPath)) System.IO.File.Delete(setPath);

                // Remembering stores the encrypted password; not remembering still writes a file
                // that keeps the username but blanks the password.
                if (isRemind)
                {
                    RemindLoginInfo remindInfo = new RemindLoginInfo();
                    remindInfo.username = username;
                    remindInfo.password = AesUtil.Encrypt(password, QiGlobal.AES_KEY, "");
                    remindInfo.isremind = isRemind;

                    string setJson = JsonConvert.SerializeObject(remindInfo);
                    System.IO.File.WriteAllText(setPath, setJson);
                }
                else
                {
                    RemindLoginInfo remindInfo = new RemindLoginInfo();
                    remindInfo.username = username;
                    remindInfo.password = "";
                    remindInfo.isremind = isRemind;

                    string setJson = JsonConvert.SerializeObject(remindInfo);
                    System.IO.File.WriteAllText(setPath, setJson);
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "setRemindInfo() error!");
            }
        }

        /// <summary>
        /// 从文件中读取记忆的密码与账号,用于登入时的处理
        /// </summary>
        /// <returns></returns>
        public RemindLoginInfo getRemindInfo()
        {
            try
            {
                // A fresh empty object is the result when the file is absent or empty.
                RemindLoginInfo info = new RemindLoginInfo();

                string setPath = getRemindJsonFilePath();

                if (System.IO.File.Exists(setPath))
                {
                    string setJson = System.IO.File.ReadAllText(setPath);
                    if (!string.IsNullOrEmpty(setJson)) // 不为空，则需要解密
                    {
                        info = JsonConvert.DeserializeObject<RemindLoginInfo>(setJson);

                        // Decryption runs only for entries written with isremind true and a
                        // non-empty password, which matches the two shapes setRemindInfo writes.
                        if (info.isremind == true && !string.IsNullOrEmpty(info.password))
                        {
                            info.password = AesUtil.Decrypt(info.password, QiGlobal.AES_KEY, "");

                        }
                    }
                }

                return info;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getRemindInfo() error,return empty!");
                // Errors yield a new empty object, so this path never returns null.
                return new RemindLoginInfo();
            }
        }

        #endregion


        #region 会话缓存的操作


        /// <summary>
        /// 覆盖存储 curuser的JSON节点文档
        /// </summary>
        /// <param name="json"></param>
        private void writeJson(string json)
        {
            // WriteAllText replaces the whole file, so the file only ever holds the latest
            // session.
            System.IO.File.WriteAllText(getCurruserJsonFilePath(), json);
        }

        /// <summary>
        /// 删除会话JSON（启动时与退出登录时）
        /// </summary>
        public void removeJson()
        {
            string jsonPath = getCurruserJsonFilePath();
            if (System.IO.File.Exists(jsonPath)) System.IO.File.Delete(jsonPath);
        }

        /// <summary>
        /// 从JSON节点文档中获取对应的 curruser记录信息
        /// </summary>
        /// <returns></returns>
        private string readJson()
        {
            string jsonPath = getCurruserJsonFilePath();
            // An absent file maps to an empty string, which getActiveCurrUser takes as the signal
            // to query the database.
            if (!System.IO.File.Exists(jsonPath)) return string.Empty;
            return System.IO.File.ReadAllText(jsonPath);
        }
        #endregion
    }
}
