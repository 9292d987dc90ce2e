/*
 * Checks the local outbox from submission to upload against the test server shared by the "server"
 * collection. SubmitParcel fills and verifies a locally stored form and queues it, and Received
 * polls the server's received folder for a matching body. The tests share one outbox store, the
 * LocalState upload files and that folder. The later tests depend on the worker that B starts
 * still running, and D and E clear the outbox so that leftover items don't reach the tests after
 * them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    /// <summary>
    /// The outbox worker runs from B on, so these run in the order of their names.
    /// </summary>
    [Collection("server")]
    [TestCaseOrderer("ElreTro.Tests.ByNameOrderer", "ElreTro.Tests")]
    public class OutboxTests
    {
        private readonly ServerFixture m_Fixture;

        public OutboxTests(ServerFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static OutboxItem SubmitParcel(long formId, string code, string id = null)
        {
            // Stores template 400 together with a copy whose ids are renamed to 999, so that form
            // 999 loads locally; test B expects the server to refuse it as an unknown form.
            Forms.Store(Forms.Xml(400), Forms.Xml(400).Replace("id=\"400\"", "id=\"999\"").Replace("templateId=\"400\"", "templateId=\"999\""));
            ElreTroForm form = Forms.Load(formId, true);
            ((BarCodeElreTroField)form.getField(0)).receiveBarCode(code);
            string error;
            // Verification has to succeed and switch the form to its verify display before it can
            // be submitted; the error text becomes the assertion message.
            Assert.True(form.executeCommand(ElreTroFormCommands.FORM_COMMAND_VERIFY, out error), error);
            Assert.Equal(ElreTroForm.Display.VERIFY_DISPLAY, form.getDisplayMode());
            // A null id leaves the submission id to Forms.Submit.
            return Forms.Submit(form, id);
        }

        private string Received(Func<string, bool> match)
        {
            string found = null;
            // The lambda stores each poll's result in found, so the last match is returned. If
            // nothing matches within 30 seconds, found stays null. Every file is reread on each
            // poll.
            SpinWait.SpinUntil(() => (found = Directory.GetFiles(m_Fixture.Server.ReceivedFolder).Select(File.ReadAllText).FirstOrDefault(match)) != null, 30000);
            return found;
        }

        [Fact]
        public void A_SubmitQueuesTheFormWithItsValues()
        {
            OutboxItem item = SubmitParcel(400, "4006381333931");
            Assert.NotNull(new OutboxStore().getItem(item.m_ItemId));
            Assert.Contains("applicationId=\"400\"", item.m_sSubmissionXml);
            Assert.Contains("<Value>4006381333931</Value>", item.m_sSubmissionXml);
            // Each queued item also writes an upload file under LocalState, named after its
            // submission GUID.
            string upload = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalState", "outboxitem_" + item.m_SubmissionGuid + ".xml"));
            Assert.Contains("submissionTimeOffset=", upload);
            Assert.Contains("4006381333931", upload);

            // A GS1 code holds group separators, which XML can't carry; the rest is kept.
            item = SubmitParcel(400, "\u001D01Łódź");
            upload = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalState", "outboxitem_" + item.m_SubmissionGuid + ".xml"));
            Assert.Contains("01Łódź", upload);
        }

        [Fact]
        public void B_UploadSendsQueuedItemsAndKeepsThoseTheServerRefuses()
        {
            OutboxItem refused = SubmitParcel(999, "999");
            OutboxItem accepted = SubmitParcel(400, "5901234123457");
            // Starts the outbox worker; from here on it keeps running for the later tests.
            ServerFixture.Outside(LocalOutboxService.Instance.begin);

            Assert.NotNull(Received(body => body.Contains("5901234123457")));
            // An accepted item is removed from the store once it is sent. The refused item stays
            // queued, and its rejection shows up only in the debug status log.
            Assert.True(SpinWait.SpinUntil(() => new OutboxStore().getItem(accepted.m_ItemId) == null, 10000));
            Assert.True(SpinWait.SpinUntil(() => new DebugStatusStore().getDisplay("\n").Contains("Unknown form 999"), 30000));
            Assert.NotNull(new OutboxStore().getItem(refused.m_ItemId));
        }

        [Fact]
        public void C_SendDiagnosticsUploadsAManualReportOfTheDiagnosticsText()
        {
            ServerFixture.Outside(() => App.application.AppendDebugStatus("User requested a diagnostic upload.", true, true));
            // The report comes from the server's received folder and not from the outbox store.
            string report = Received(body => body.Contains("manualDiagnostic=\"true\""));
            Assert.NotNull(report);
            Assert.Contains("applicationId=\"10\"", report);
            Assert.Contains("User requested a diagnostic upload.", report);
            Assert.Contains("ID: 5551234567", report);
            Assert.Contains(AppSettings.GetAppGuid(), report);
        }

        [Fact]
        public void D_DeleteAllEmptiesTheOutboxAndLogsEachItem()
        {
            SubmitParcel(999, "111");
            LocalOutboxService.Instance.ClearOutbox();
            Assert.Equal(0, new OutboxStore().Count());
            // Clearing writes one status line for each deleted item.
            Assert.Contains("\"Delivery\" deleted.", new OutboxStatusStore().getDisplay("\n"));
        }

        [Fact]
        public void E_AnItemQueuedAfterStartIsNotConvertedAgainAtTheNextStart()
        {
            // Neither the start nor a fresh submission should call for the outbox conversion.
            Assert.False(LocalOutboxService.IsOutboxUpdateNeeded());
            OutboxItem item = SubmitParcel(999, "222");
            Assert.NotNull(new OutboxStore().getItem(item.m_ItemId));
            Assert.False(LocalOutboxService.IsOutboxUpdateNeeded());
            // Empties the outbox so that the refused item doesn't wait in the queue for the tests
            // after this one.
            LocalOutboxService.Instance.ClearOutbox();
        }

        [Fact]
        public void F_AnItemSubmittedUnderTheTestIdLeavesTheOutboxWithoutAnUpload()
        {
            OutboxItem item = SubmitParcel(400, "333", "0000000001");
            Assert.True(SpinWait.SpinUntil(() => new OutboxStore().getItem(item.m_ItemId) == null, 30000));
            Assert.Contains("\"Delivery\" ignored.", new OutboxStatusStore().getDisplay("\n"));
            // The server has to have received no body holding this code.
            Assert.DoesNotContain(Directory.GetFiles(m_Fixture.Server.ReceivedFolder).Select(File.ReadAllText), body => body.Contains(">333<"));
        }
    }
}
