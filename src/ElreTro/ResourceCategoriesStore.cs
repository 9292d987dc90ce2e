using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreTro
{
    /// <summary>
    /// The resource categories sent by the server, nested ones with their parent's id.
    /// </summary>
    public class ResourceCategoriesStore : Store<ResourceCategoryItem>
    {
        public ResourceCategoriesStore() : base("ResourceCategories")
        {
        }

        public long? addItem(ResourceCategoryItem item)
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    context.Database.Insert(item);
                    return item.m_ItemId;
                }
            }
        }

        public List<ResourceCategoryItem> GetAll()
        {
            lock (GetLockObject())
            {
                using (var context = GetContext())
                {
                    // In the order the server sent them.
                    return context.Table.OrderBy(e => e.m_ItemId).ToList();
                }
            }
        }
    }
}
