using System.Collections.Generic;

namespace ElreTro
{
    // Stores forms that need not be persistent
    // For example, forms with pictures can get too big,
    // and should not be stored in SQLite directly. 
    // When a form is saved, the picture is extracted into a
    // separate file, but the entire form can be kept in memory
    public class NonPersistentFormStore
    {
        private static object LockObject = new object();

        private NonPersistentFormStore() {
            // Private c'tor
        }

        /// <summary>
        /// Static, so every form kept here lives for the whole process until Clear is called, and
        /// is gone when the app ends.
        /// </summary>
        private static Dictionary<long, ElreTroForm> m_Forms = new Dictionary<long, ElreTroForm>();

        /// <summary>
        /// Setting an existing ID replaces the form it held; a null form can be stored as well.
        /// </summary>
        public static void setForm(long ID, ElreTroForm Form)
        {
            lock (LockObject) {
                if (m_Forms.ContainsKey(ID))
                    m_Forms[ID] = Form;
                else
                    m_Forms.Add(ID, Form);
            }
        }

        /// <summary>
        /// Returns null both for an unknown ID and for an ID stored with a null form.
        /// </summary>
        public static ElreTroForm getForm(long ID)
        {
            lock (LockObject) {
                if (m_Forms.ContainsKey(ID))
                    return m_Forms[ID];
                else
                    return null;
            }
        }

        public static void Clear()
        {
            lock (LockObject) {
                m_Forms.Clear();
            }
        }
    } // NonPersistentFormStore class
} // namespace
