/*
 * Plain summary of a stored form for lists, filled field by field from a database row;
 * CompareFormNames sorts these by title.
 */
using System;

using System.Runtime.Serialization.Json;

namespace ElreTro
{
    public class FormIndexCrossReference
    {
        public static int CompareFormNames(FormIndexCrossReference x, FormIndexCrossReference y)
        {
            return x.Title.CompareTo(y.Title);
        }

        public string Title;
        public String Description;
        public long Id;
        public bool bAppBarForm;
        public bool bMainPageForm;
        public string SelectionKeyList;
    }
}
