/*
 * Keeps one comma-separated tag string per user in the tbl_tag table of CommentTagContext, looked
 * up by tag_uid. Reading the tags inserts a row with default tags the first time a user is seen,
 * and saving inserts or updates that row. getTagList splits the stored string into a list of
 * trimmed tags. Database errors are caught and passed to QiLog.error, and the methods then return
 * an empty string, false or an empty list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeRo.Models.Api.ChatSet;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.TransControls.Chat;

namespace RalmeRo.Models.Comment
{
    internal class CommentTagHelper
    {
        /// <summary>
        /// Default tags written verbatim for a user who has no row yet.
        /// </summary>
        private string _defTagValue = "新客,重要,潜在";

        public CommentTagHelper()
        {
        }

        public string getCommentTagValue(string userId)
        {
            try
            {
                string tagValue = string.Empty;

                using(CommentTagContext ctx = new CommentTagContext())
                {
                    // Reading has a side effect: the first call for a user stores the default tags
                    // and returns them. The lookup runs twice, a count and then FirstOrDefault,
                    // and if several rows share the uid the first row's value wins.
                    if(ctx.tbl_tag.Where(t=>t.tag_uid == userId).Count() == 0)
                    {
                        CommentTagEntity entity = new CommentTagEntity();
                        entity.tag_uid = userId;
                        entity.tag_value = _defTagValue;

                        ctx.Add(entity);
                        ctx.SaveChanges();

                        //Default value
                        tagValue = _defTagValue;
                    }
                    else
                    {
                        CommentTagEntity? tagInfo = ctx.tbl_tag.Where(t=>t.tag_uid == userId).FirstOrDefault();
                        // If no row is found on this second query, tagValue stays empty.
                        if(tagInfo != null)
                        {
                            tagValue = tagInfo.tag_value;
                        }
                    }
                }

                return tagValue;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getCommentTagValue error!");
                return string.Empty;
            }
        }

        public bool saveCommentTagInfo(string userId,string tagValue)
        {
            try
            {
                bool retStatus = false;
                using (CommentTagContext ctx = new CommentTagContext())
                {
                    // This is an upsert keyed on tag_uid. Only the update path sets
                    // tag_updatetime, so an inserted row keeps whatever default the entity has.
                    CommentTagEntity? tagEntity = ctx.tbl_tag.Where((t) => t.tag_uid == userId).FirstOrDefault();

                    if (tagEntity == null)
                    {
                        CommentTagEntity entity = new CommentTagEntity();
                        entity.tag_uid = userId;
                        entity.tag_value = tagValue;

                        ctx.Add(entity);
                        // Returns true only when SaveChanges reports at least one affected row.
                        if (ctx.SaveChanges() > 0)
                        {
                            retStatus = true;
                        }
                    }
                    else
                    {
                        tagEntity.tag_value = tagValue;
                        tagEntity.tag_updatetime = System.DateTime.Now;
                        ctx.Update(tagEntity);
                        if(ctx.SaveChanges() > 0)
                        {
                            retStatus = true;
                        }
                    }
                }

                return retStatus;
            }
            catch(Exception ex)
            {
                QiLog.error(ex, "saveCommentTagInfo error!");
                return false;
            }
        }

        public List<string> getTagList(string userId)
        {
            List<string> listTags = new List<string>();

            // Calling this can create the user's row with default tags, and on any database error
            // it yields an empty list.
            string tagValue = getCommentTagValue(userId);
            if(!string.IsNullOrEmpty(tagValue))
            {
                // Splits on both the ASCII comma and the full-width comma, then drops empty
                // pieces. Example: "a, b，,c" becomes ["a", "b", "c"].
                foreach (string item in tagValue.Split(new char[] { ',', '，' }))
                {
                    string tag = item.Trim();
                    if (!string.IsNullOrEmpty(tag))
                    {
                        listTags.Add(tag);
                    }
                }
            }
            
            return listTags;
        }
    }
}
