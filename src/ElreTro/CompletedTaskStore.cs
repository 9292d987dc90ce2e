/*
 * Records which tasks are done, keyed by task id string, in a table named "CompletedTasks" managed
 * by the Store base. CompletedTaskItem is the row type: sqlite-net attributes make m_Id an
 * auto-incremented primary key and index m_TaskId for lookups. Each store method holds the base's
 * lock while querying or changing the table. addItem calls getItem first so each task id is stored
 * once, and on failure it logs the exception and returns -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
	public class CompletedTaskItem
	{
        [SQLite.AutoIncrement, SQLite.PrimaryKey]
        public int m_Id { get; set; }

        [SQLite.Indexed]
		public String m_TaskId { get; set; }

		public System.DateTime m_CompletionDate { get; set; }

		public CompletedTaskItem()
		{
			// A bare instance defaults to the current local time and an empty task id, so no field
			// starts null.
			m_CompletionDate = DateTime.Now;
			m_TaskId = "";
		}
		public CompletedTaskItem(String TaskId, DateTime CompletionDate)
		{
			m_CompletionDate = CompletionDate;
			m_TaskId = TaskId;
		}
	}


	public class CompletedTaskStore : Store<CompletedTaskItem>
	{
		// CONSTRUCTOR
		public CompletedTaskStore() : base("CompletedTasks")
		{
		}


		// INSERTING ITEM INTO DB
		// IF ITEM ALREADY EXISTS DOES NOT ADD, AND ITS KEY IS RETURNED.
		public long? addItem(CompletedTaskItem item)
		{
			CompletedTaskItem existing = getItem(item.m_TaskId);
			// For an existing task, the stored row's m_Id is returned, giving the caller the
			// persisted key.
			if (existing  != null)
				return existing.m_Id;
			lock (GetLockObject())
			{
				var ctx = GetContext();
				try
				{
					ctx.Database.Insert(item);
					// sqlite-net's Insert fills the auto-increment m_Id on the object, so this
					// returns the newly assigned key.
					return item.m_Id;
				}
				catch (Exception ex)
				{
					App.application.AppendDebugStatus(ex.ToString());
					return -1;
				}
			}
		}

		// GET ITEM
		public CompletedTaskItem getItem(String TaskId)
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				return ctx.Table.Where(e => e.m_TaskId == TaskId).FirstOrDefault();
			}
		}


		// GET ALL COMPLETED TASKS
		public List<CompletedTaskItem> GetAll()
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				return ctx.Table.Select(e => e).ToList();
			}
		}


		// REMOVE COMPLETED TASK
		public void removeItem(CompletedTaskItem item)
		{
			lock (GetLockObject())
			{
				var ctx = GetContext();
				// Matching is by task id, so any instance carrying the same m_TaskId removes the
				// first stored row for it.
				var rm = ctx.Table.Where(e => (e.m_TaskId == item.m_TaskId)).FirstOrDefault();
				if (rm != null)
					ctx.Database.Delete(rm);
			}
		}

	}
}
