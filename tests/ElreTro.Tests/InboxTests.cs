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
        [Fact]
        public void RefreshStoresFormsNewsResourcesAndDownloadsFiles()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            LocalInboxService.Instance.RefreshDone += m => done.Set();
            string err = "";
            LocalInboxService.Instance.RunWorkerCompleted += (o, e) => err = e.Error?.ToString();
            LocalInboxService.Instance.begin();
            Assert.True(done.WaitOne(30000), new DebugStatusStore().getDisplay("\n") + err);

            FormStore forms = new FormStore();
            Assert.True(forms.GetIndex(100) != null, AppSettings.GetValue(AppSettings.LAST_REFRESH_ERROR) + new DebugStatusStore().getDisplay("\n"));
            Assert.Equal("Store Visit", forms.GetIndex(100).Title);
            Assert.Contains(new NewsStore().GetAll(), n => n.m_Title == "New planogram");
            Assert.Equal(2, new ResourceCategoriesStore().Count());
            Assert.Equal("pat.field@example.com", AppSettings.GetValue("serverSentEmail"));

            ResourceItem guide = new ResourcesStore().GetAll().Single(r => r.m_Title == "guide");
            string file = Path.Combine(AppContext.BaseDirectory, "LocalState", guide.m_Filename);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && new FileInfo(file).Length > 0, 30000));
            Assert.StartsWith("Shelf guide", File.ReadAllText(file));
        }
    }
}
