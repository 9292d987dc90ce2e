/*
 * Reads and rewrites the stored form index table. Every method takes the base store's lock object
 * before getting a context, so reads and rewrites made through this class never interleave. Update
 * is the only method that inserts rows, and it replaces the whole table from a downloaded
 * collection. The getters return a single row, a full collection or title summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SQLite;

namespace ElreTro
{
    public class FormStore : Store<FormIndex>
    {
		public FormStore() : base ("Forms")
		{
		}

        public FormIndex GetIndex(long Id)
        {
            StoreContext<FormIndex> Context = null;
            lock (GetLockObject())
            {
                Context = GetContext();
                // Returns null when no row matches and throws if more than one row has the same
                // Id.
                return (from e in Context.Table
                        where e.Id == Id
                        select e).SingleOrDefault();
            }

        }

        public FormCollection GetFormCollection()
        {
			FormCollection Collection = new FormCollection();
			
			StoreContext<FormIndex> Context = null;
            lock (GetLockObject())
            {
                Context = GetContext();
                foreach (var Index in Context.Table)
                {
                    Collection.AddIndex(Index);
                }
            }

            return Collection;
        }

        public List<FormIndexCrossReference> GetCrossReferenceList()
        {
            var Result = new List<FormIndexCrossReference>();
            StoreContext<FormIndex> Context = null;
            List<FormIndex> Values;
            lock (GetLockObject())
            {
                Context = GetContext();
                // Ordering by the auto-assigned key returns forms in the order Update inserted
                // them.
                Values = (from e in Context.Table orderby e.Index select e).ToList();

                int Count = 0;
				
                foreach (var Index in Values)
                {
                    var CrossReference = new FormIndexCrossReference();
                    CrossReference.Title = Index.Title;
                    CrossReference.Description = Index.Description;
                    CrossReference.Id = Index.Id;
                    CrossReference.SelectionKeyList = Index.SelectionKeyList;
                    CrossReference.bAppBarForm = Index.bAppBarForm;
                    CrossReference.bMainPageForm = Index.bMainPageForm;
                    Result.Add(CrossReference);
                    Count++;
                }
                
            }
            return Result;
        }

	
        public void Update(FormCollection Collection)
        {
            StoreContext<FormIndex> Context = null;
            lock (GetLockObject())
            {
                Context = GetContext();
                // Clearing first means any form missing from the new collection disappears and
                // rows are rebuilt from scratch. For example, a collection of three entries with
                // commands add, remove and update leaves two rows.
                Context.Database.DeleteAll<FormIndex>();
                for (var Index = 0; Index < Collection.Size(); Index++ )
                {
                    var o = Collection.GetFormIndex(Index);
                    if (o != null)
                    {
                        if (o.Command != null)
                        {
                            // Only add and update entries are inserted; remove, any other command
                            // and a null command drop the entry.
                            switch (o.Command)
                            {
                                case "add":
                                    break;
                                case "update":
                                    break;
                                case "remove":
                                    continue;
                                default:
                                    continue;
                            }
                            Context.Database.Insert(o);
                        }
						
                    }
				}
            }
        }

        public void RemoveForm(long Id)
        {
            StoreContext<FormIndex> Context = null;
            lock (GetLockObject())
            {
                Context = GetContext();

                // If several rows share the Id, only the first one found is deleted; a missing Id
                // does nothing.
                FormIndex  indexToDelete =
                (from e in Context.Table
                            where e.Id == Id
                            select e).FirstOrDefault();

                if (indexToDelete != null)
                    Context.Database.Delete(indexToDelete);

            }

        }
    }
}
