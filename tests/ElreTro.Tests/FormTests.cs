using System;
using System.Collections.Generic;
using System.Linq;
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    /// <summary>
    /// Joining the "server" collection gives the class the shared ServerFixture, whose device ID
    /// and server URL the submissions use. Together with the assembly-wide setting that disables
    /// parallelization, it also makes these tests run one at a time with the other test classes.
    /// </summary>
    [Collection("server")]
    public class FormTests
    {
        [Fact]
        public void OpeningAFormKeepsOrDiscardsThePreviousSessionsValues()
        {
            // Seeds a last-session value for form 100 and saves "true" as the form's last-session
            // flag, so that the load below with discardPreviousValues false has a value to bring
            // back.
            Forms.Store(Forms.Xml(100));
            new TombstoneStore().setLastFieldValue("100_100_1", "pat@example.com");
            ElreTroForm.saveLastTSFormValue(100, "true");

            ElreTroForm kept = Forms.Load(100, false);
            // The loaded form is expected to be the one on top of AppSettings.m_FormStack, not a
            // copy.
            Assert.Same(kept, AppSettings.m_FormStack.Get());
            Assert.Equal("Store Visit", kept.getTitle());
            Assert.Equal("pat@example.com", kept.getLastTSFieldValue(kept.getField(0)));
            Assert.Equal("standard", kept.getLayoutType());

            ElreTroForm discarded = Forms.Load(100, true);
            // With discardPreviousValues true, the seeded value must not come back; the check
            // accepts either null or an empty string.
            Assert.True(string.IsNullOrEmpty(discarded.getLastTSFieldValue(discarded.getField(0))));
        }

        [Fact]
        public void NextStopsOnAnEmptyRequiredFieldAndVerifyFollowsTheLastGroup()
        {
            // Form 100 is stored together with form 300 because Store replaces everything stored,
            // and form 300 is loaded later in this test.
            Forms.Store(Forms.Xml(100), Forms.Xml(300));
            ElreTroForm visit = Forms.Load(100, true);
            string error;
            // NEXT on form 100 with nothing filled fails. The error text must name the required
            // field's prompt, and the form must stay on group 0.
            Assert.False(visit.executeCommand(ElreTroFormCommands.FORM_COMMAND_NEXT, out error));
            Assert.Contains("Contact email", error);
            Assert.Equal(0, visit.getCurrentGroupIndex());

            ElreTroForm tasks = Forms.Load(300, true);
            // Form 300 lets NEXT through with nothing filled and switches to the verify display,
            // so the group it left was its last one. BACK must bring it back to the group display.
            Assert.True(tasks.executeCommand(ElreTroFormCommands.FORM_COMMAND_NEXT, out error));
            Assert.Equal(ElreTroForm.Display.VERIFY_DISPLAY, tasks.getDisplayMode());
            tasks.executeCommand(ElreTroFormCommands.FORM_COMMAND_BACK, out error);
            Assert.Equal(ElreTroForm.Display.GROUP_DISPLAY, tasks.getDisplayMode());
        }

        [Fact]
        public void AGroupShowsOnlyWhenItsRuleFieldHoldsTheValue()
        {
            Forms.Store(Forms.Xml(500));
            ElreTroForm form = Forms.Load(500, true);
            string error;

            ((BarCodeElreTroField)form.getField(0)).receiveBarCode("OK");
            // With "OK" in the first field, NEXT lands on the group titled "Where". After BACK and
            // "DAMAGED", it lands on "Damaged parcel", so the same step reaches a different group
            // depending on the rule field's value.
            Assert.True(form.executeCommand(ElreTroFormCommands.FORM_COMMAND_NEXT, out error));
            Assert.Equal("Where", form.getGroup(form.getCurrentGroupIndex()).getGroupTitle());

            form.executeCommand(ElreTroFormCommands.FORM_COMMAND_BACK, out error);
            ((BarCodeElreTroField)form.getField(0)).receiveBarCode("DAMAGED");
            Assert.True(form.executeCommand(ElreTroFormCommands.FORM_COMMAND_NEXT, out error));
            Assert.Equal("Damaged parcel", form.getGroup(form.getCurrentGroupIndex()).getGroupTitle());
        }

        [Fact]
        public void ParsingSkipsUntypedAndUnknownFieldsAndKeepsChoiceSets()
        {
            Forms.Store(Forms.Xml(500));
            ElreTroForm form = Forms.Load(500, true);
            // Form 500 is expected to yield three fields; the field at index 2 must be an indexed
            // list with two choice sets.
            Assert.Equal(3, form.size());
            IndexedListElreTroField depot = (IndexedListElreTroField)form.getField(2);
            Assert.Equal(2, depot.getChoiceSetCount());
            Assert.False(depot.selectChoiceSet(0));
            // Each populateList entry is a '|'-joined string, and only the part before the first
            // '|' is compared.
            Assert.Equal(new[] { "North 1", "North 2" }, depot.populateList().Select(e => e.Split('|')[0]));
            // selectNextChoiceSet moves to the second set, which has one entry. Called once more,
            // it must give two entries again, the count of the first set.
            Assert.True(depot.selectNextChoiceSet());
            Assert.Equal(new[] { "South 1" }, depot.populateList().Select(e => e.Split('|')[0]));
            depot.selectNextChoiceSet();
            Assert.Equal(2, depot.populateList().Count);

            depot.setValue("N1", true);
            Assert.Equal("North 1", depot.getSubmissionDisplay());
            // A value that matches no choice must leave the current index at -1 and give an empty
            // display, not keep "North 1".
            depot.setValue("N9", true);
            Assert.Equal(-1, depot.getCurrentIndexValue());
            Assert.Equal("", depot.getSubmissionDisplay());
        }

        [Fact]
        public void EachSavedRepeatingSequenceEntryIsKeptAndADeleteIsRecorded()
        {
            // Form 700's first group holds a List field with a RepeatingSequence whose returnGroup
            // is "700_1" and whose groupList is "700_2", so each entry is filled in through the
            // badge field of group 2. The title check at 413 shows that returnGroup resolves to
            // group 1.
            Forms.Store("<Form id=\"700\" command=\"add\" title=\"Contacts\">" +
                "<Group id=\"1\" templateId=\"700\" title=\"Contacts\"><Field id=\"1\" templateId=\"700\" type=\"List\" prompt=\"Contact\">" +
                "<RepeatingSequence returnGroup=\"700_1\" groupList=\"700_2\"/></Field></Group>" +
                "<Group id=\"2\" templateId=\"700\" title=\"New contact\"><Field id=\"2\" templateId=\"700\" type=\"BarCode\" prompt=\"Badge\"/></Group></Form>");
            ElreTroForm form = Forms.Load(700, true);
            RepeatingSequence sequence = form.getField(0).getRepeatingSequence();
            Assert.Equal("Contacts", sequence.getReturnDisplayGroup().getGroupTitle());
            string error;
            foreach (string name in new[] { "Ann", "Bob" })
            {
                // Each pass adds an item, fills the badge for it, and saves it with the
                // repeating-sequence save command, which must succeed.
                sequence.addItem();
                ((BarCodeElreTroField)form.getField(1)).receiveBarCode(name);
                Assert.True(form.executeCommand(ElreTroFormCommands.FORM_COMMAND_SAVE_REPEATING_SEQUENCE, out error));
            }
            // doSave with "delete" and item 7 must produce an Iteration element carrying that
            // action and that rs_itemId.
            Assert.Contains("<Iteration action=\"delete\" rs_itemId=\"7\"", sequence.doSave("delete", 7));
            sequence.deleteItem("r1", null);
            sequence.deleteItem("r2", null);
            // After two deletes by reference ID, the inner XML still holds both saved names and
            // the r2 reference, so deleted entries stay in the XML instead of being dropped from
            // it.
            string xml = sequence.getInnerXml();
            Assert.Contains("Ann", xml);
            Assert.Contains("Bob", xml);
            Assert.Contains("referenceId=\"r2\"", xml);
        }

        [Fact]
        public void AMultiListKeepsItsChecksInStepWithItsChoices()
        {
            // A whittleMode Multi-List with two keyed choice sets (two and one choices) and one
            // permanent choice.
            Forms.Store("<Form id=\"800\" command=\"add\" title=\"Shelf\"><Group id=\"1\" templateId=\"800\" title=\"Shelf\">" +
                "<Field id=\"1\" templateId=\"800\" type=\"Multi-List\" prompt=\"Faults\" whittleMode=\"true\">" +
                "<ChoiceSet key=\"a\"><Choice value=\"A1\" display=\"Dent\"/><Choice value=\"A2\" display=\"Tear\"/></ChoiceSet>" +
                "<ChoiceSet key=\"b\"><Choice value=\"B1\" display=\"Wet\"/></ChoiceSet>" +
                "<PermanentChoices><Choice value=\"P\" display=\"None\"/></PermanentChoices></Field></Group></Form>");
            IndexedMultiListElreTroField faults = (IndexedMultiListElreTroField)Forms.Load(800, true).getField(0);
            faults.selectChoiceSet("a");
            faults.setItemChecked(0, true);
            // Switching from set "a", where the first choice was checked, to set "b" must succeed
            // and show an empty value, since that check belongs to set "a".
            Assert.True(faults.selectChoiceSet("b"));
            Assert.Equal("", faults.getValueDisplay());
            faults.addItemToList("N1", "Nick", null, "rs1", null, false);
            // An added entry whose display differs only in case from an earlier one must throw.
            // The exception is matched by its type's name.
            Assert.Equal("DuplicateEntryException", Assert.ThrowsAny<Exception>(() => faults.addItemToList("N2", "NICK", null, "rs2", null, false)).GetType().Name);

            faults = (IndexedMultiListElreTroField)Forms.Load(800, false).getField(0);
            faults.selectChoiceSet("b");
            // After a reload that keeps previous values, the list must show the permanent choice,
            // then set b's choice, then the added entry, so the added entry outlives the reload.
            Assert.Equal(new[] { "None", "Wet", "Nick" }, faults.populateList());
            faults.setItemChecked(1, true);
            faults.setItemChecked(2, true);
            // With "Wet" and "Nick" checked, afterSubmission must take the checked choice "Wet"
            // out of the list and clear the shown value, in line with the field's whittleMode.
            faults.afterSubmission();
            Assert.DoesNotContain("Wet", faults.populateList());
            Assert.Equal("", faults.getValueDisplay());
        }

        [Fact]
        public void GlobalValuesAreEscapedInTheSubmission()
        {
            Forms.Store(Forms.Xml(100));
            ElreTroForm.saveGlobalKeyValue("banner", "Smith & <Sons>");
            try
            {
                OutboxItem item = Forms.Submit(Forms.Load(100, true));
                // The ampersand and angle brackets of the global value must appear as XML entities
                // inside the Value element.
                Assert.Contains("<Value key=\"banner\">Smith &amp; &lt;Sons&gt;</Value>", item.m_sSubmissionXml);
            }
            finally
            {
                // Clearing in finally keeps the banner out of later tests' submissions even when
                // the assertion fails.
                ElreTroForm.clearGlobalKeyValues();
            }
        }

        [Fact]
        public void OnlyAddedOrUpdatedFormsAreStored()
        {
            // Form 300 is sent with its command changed to delete, so only form 100 may end up in
            // the store's index.
            Forms.Store(Forms.Xml(100), Forms.Xml(300).Replace("command=\"add\"", "command=\"delete\""));
            Assert.NotNull(new FormStore().GetIndex(100));
            Assert.Null(new FormStore().GetIndex(300));
        }

        [Fact]
        public void SubmittingATaskHidesItsChoiceInTheTaskList()
        {
            Forms.Store(Forms.Xml(100), Forms.Xml(300));
            ElreTroForm visit = Forms.Load(100, true, "T1");
            OutboxItem item = Forms.Submit(visit);
            // A form loaded with a task ID must carry that ID as a taskId attribute in its
            // submission.
            Assert.Contains("taskId=\"T1\"", item.m_sSubmissionXml);

            ElreTroForm tasks = Forms.Load(300, true);
            List<string> open = ((KeyedList)tasks.getField(0)).populateList();
            // After task T1 is submitted, form 300's task list must hold a single entry, the one
            // for T2.
            Assert.Single(open);
            Assert.Contains("T2", open[0]);
        }

        [Fact]
        public void ALastKnownStoreValueComesBackForItsStoreOnly()
        {
            Forms.Store(Forms.Xml(600));
            ElreTroForm form = Forms.Load(600, true);
            form.getField(0).setValueFromDisplay("Store 12", true);
            ((BarCodeElreTroField)form.getField(1)).receiveBarCode("A-7");
            Forms.Submit(form);

            form = Forms.Load(600, true);
            form.getField(0).setValueFromDisplay("Store 12", true);
            // The submitted "A-7" must come back for Store 12, and null for Store 14, which has no
            // submission of its own.
            Assert.Equal("A-7", form.getLastStoreFieldValue(form.getField(1)));
            form.getField(0).setValueFromDisplay("Store 14", true);
            Assert.Null(form.getLastStoreFieldValue(form.getField(1)));
        }
    }
}
