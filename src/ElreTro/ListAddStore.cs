/*
 * Keeps the entries users add to list fields in the "ListAdditions" database, one row per entry,
 * keyed by form, template and field ids plus a choice-set key. Every method takes the store's
 * shared lock and opens its own connection. A temporary row lasts until MarkAsSubmitted makes it
 * permanent or DeleteTemporaryListAdditions removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    /// <summary>
    /// List additions per form, template and field, in the order they were added.
    /// </summary>
    public class ListAddStore : Store<ListAddIndex>
    {
        public ListAddStore() : base("ListAdditions")
        {
        }

        /// <summary>
        /// A null setKey gives the additions of every choice set.
        /// </summary>
        public List<ListAddIndex> getAddValues(long FormId, long TemplateId, long FieldId, string SetKey)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    var query = context.Table.Where(e => e.FormId == FormId && e.TemplateId == TemplateId && e.FieldId == FieldId);
                    if (SetKey != null)
                        query = query.Where(e => e.SetKey == SetKey);
                    // m_ItemId is auto-incremented, so ordering by it returns the entries in the
                    // order they were saved.
                    return query.OrderBy(e => e.m_ItemId).ToList();
                }
            }
        }

        public void SaveListAddition(long FormId, long TemplateId, long FieldId, string SetKey, string RepeatingSequenceId, string Display, bool bTemporary, string RSSubmitXml)
        {
            ListAddIndex item = new ListAddIndex();
            item.FormId = FormId;
            item.TemplateId = TemplateId;
            item.FieldId = FieldId;
            item.SetKey = SetKey;
            // RepeatingSequenceId becomes Add_Id, the key that DeleteListAddition matches, and
            // Display becomes Add_value.
            item.Add_Id = RepeatingSequenceId;
            item.Add_value = Display;
            item.bTemporary = bTemporary;
            item.RepeatingSequenceXML = RSSubmitXml;
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    context.Database.Insert(item);
                }
            }
        }

        public void DeleteTemporaryListAdditions(long FormId, long TemplateId, long FieldId)
        {
            Delete(e => e.FormId == FormId && e.TemplateId == TemplateId && e.FieldId == FieldId && e.bTemporary);
        }

        public void MarkAsSubmitted(long FormId, long TemplateId, long FieldId)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    // The matching rows are read into a list before any update, so the table does
                    // not change while the query is still being read. Each row keeps its primary
                    // key, which Update needs.
                    foreach (ListAddIndex item in context.Table.Where(e => e.FormId == FormId && e.TemplateId == TemplateId && e.FieldId == FieldId && e.bTemporary).ToList())
                    {
                        item.bTemporary = false;
                        context.Database.Update(item);
                    }
                }
            }
        }

        public void DeleteListAddition(long FormId, long TemplateId, long FieldId, string SetKey, string AddId)
        {
            Delete(e => e.FormId == FormId && e.TemplateId == TemplateId && e.FieldId == FieldId && e.SetKey == SetKey && e.Add_Id == AddId);
        }

        public void DeleteListAdditions(long FormId, long TemplateId, long FieldId)
        {
            // Removes every entry of the field in all choice sets, temporary or not.
            Delete(e => e.FormId == FormId && e.TemplateId == TemplateId && e.FieldId == FieldId);
        }

        private void Delete(System.Linq.Expressions.Expression<Func<ListAddIndex, bool>> Match)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    // The matches are read into a list first, as in MarkAsSubmitted, and then
                    // deleted one row at a time by primary key.
                    foreach (ListAddIndex item in context.Table.Where(Match).ToList())
                        context.Database.Delete(item);
                }
            }
        }
    }
}
