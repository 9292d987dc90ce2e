using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    /// <summary>Forms of the server stand-in's data, stored and loaded by the program's own code.</summary>
    public static class Forms
    {
        public static string Xml(long id)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server-data", "forms", id + ".xml"));
        }

        /// <summary>Replaces the stored forms, as a refresh does.</summary>
        public static void Store(params string[] xml)
        {
            new FormStore().Update(new FormCollection(xml.ToList()));
        }

        /// <summary>Loads a stored form as a tile tap does, without the page it navigates to.</summary>
        public static ElreTroForm Load(long id, bool discardPreviousValues, string taskId = null)
        {
            FormActivity activity = new FormActivity();
            activity.FormID = id;
            bool success = false;
            ManualResetEvent done = new ManualResetEvent(false);
            LoadFormHandler handler = new LoadFormHandler(activity, null, (ok, message) => { success = ok; done.Set(); });
            ServerFixture.Outside(() => handler.begin(new LoadFormRunnable(handler, activity, id, null, null, taskId, discardPreviousValues)));
            Assert.True(done.WaitOne(10000));
            Assert.True(success);
            return activity.Form;
        }

        /// <summary>Submits the form as the submit dialog's OK does; returns the queued item.</summary>
        public static OutboxItem Submit(ElreTroForm form, string id = null)
        {
            List<long> before = new OutboxStore().GetAll().Select(i => (long)i.m_ItemId).ToList();
            ManualResetEvent done = new ManualResetEvent(false);
            SaveRecordHandler handler = new SaveRecordHandler(form, null, (ok, message) => done.Set());
            ServerFixture.Outside(() => handler.begin(new SaveRecordRunnable(form, handler, id ?? AppSettings.IDSetting, false)));
            Assert.True(done.WaitOne(10000));
            return new OutboxStore().GetAll().FirstOrDefault(i => !before.Contains(i.m_ItemId));
        }
    }
}
