using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    [Collection("server")]
    public class InboxTests
    {
        /// <summary>Check Now, with the inbox worker started as at launch.</summary>
        private static void Refresh()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler is kept in a variable so the same delegate can be removed at 584.
            LocalInboxService.LocalInboxServiceStatusHandler handler = m => done.Set();
            LocalInboxService.Instance.RefreshDone += handler;
            ServerFixture.Outside(LocalInboxService.Instance.begin);
            LocalInboxService.Instance.RefreshFormsNow();
            Assert.True(done.WaitOne(30000));
            LocalInboxService.Instance.RefreshDone -= handler;
        }

        [Fact]
        public void RefreshStoresFormsNewsResourcesAndDownloadsFiles()
        {
            // Setting a known welcome text first lets the check at 600 show that the refresh
            // replaced it with the server's value.
            AppSettings.SetValue(AppSettings.WELCOME_TEXT_KEY, "from appconfig");
            Refresh();

            FormStore forms = new FormStore();
            Assert.NotNull(forms.GetIndex(100));
            Assert.Equal("Store Visit", forms.GetIndex(100).Title);
            Assert.Contains(new NewsStore().GetAll(), n => n.m_Title == "New planogram");
            Assert.Equal(2, new ResourceCategoriesStore().Count());
            Assert.Equal("pat.field@example.com", AppSettings.GetValue("serverSentEmail"));
            Assert.Equal("Pat Field", AppSettings.GetValue("serverSentUserName"));
            Assert.Equal("ElreTro|Served by the stand-in||", AppSettings.GetValue(AppSettings.WELCOME_TEXT_KEY));

            ResourceItem guide = new ResourcesStore().GetAll().Single(r => r.m_Title == "guide");
            string file = Path.Combine(AppContext.BaseDirectory, "LocalState", guide.m_Filename);
            // The download may finish after RefreshDone fires, so the test polls for up to 30
            // seconds for a non-empty file in LocalState under the file name the store recorded.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && new FileInfo(file).Length > 0, 30000));
            Assert.StartsWith("Shelf guide", File.ReadAllText(file));
        }

        [Theory]
        [InlineData("serverUrl", "http://127.0.0.1:{0}/clientInterface")]
        [InlineData("serverCommand", "getNothing")]
        public void ARefreshThatFailsRecordsTheErrorAndKeepsTheStores(string key, string value)
        {
            // Form 100 and at least one resource category are put in place first, so the checks at
            // 628 and 629 would notice if the failed refresh cleared either store.
            Forms.Store(Forms.Xml(100));
            if (new ResourceCategoriesStore().Count() == 0)
                new ResourceCategoriesStore().addItem(new ResourceCategoryItem("Guides", "", 1, null, null, -1));
            int categories = new ResourceCategoriesStore().Count();
            string setting = AppSettings.GetValue(key);
            AppSettings.SetValue(key, string.Format(value, ElreTroServer.Server.FreePort()));
            try
            {
                Refresh();
            }
            finally
            {
                // Restoring in finally keeps the broken URL or command out of later tests even
                // when Refresh's wait fails.
                AppSettings.SetValue(key, setting);
            }
            // Both kinds of failure are expected to record the same error text.
            Assert.Equal("Unable to connect to the server.", AppSettings.GetValue(AppSettings.LAST_REFRESH_ERROR));
            Assert.NotNull(new FormStore().GetIndex(100));
            Assert.Equal(categories, new ResourceCategoriesStore().Count());
        }
    }
}
