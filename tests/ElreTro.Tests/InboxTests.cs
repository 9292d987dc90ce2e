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
            ServerFixture.Outside(LocalInboxService.Instance.begin);
            Assert.True(done.WaitOne(30000));

            FormStore forms = new FormStore();
            Assert.NotNull(forms.GetIndex(100));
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
