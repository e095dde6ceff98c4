// DirectItem: the items of the PSTs copied or moved into the Office 365 mailbox or its online archive. Main runs
// it only after CheckRegistration, which fails here (no licence), so these tests begin behind it and call the
// methods that Main's DirectItem case calls, in its order. CopyToArchive waits 10 s after each folder (Wait).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using PST_Mover_for_Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    /// <summary>
    /// Each test builds XML store files in a Sandbox, registers them as the Outlook profile, sets
    /// the program's settings through ProgramMembers, then invokes the program's own methods by
    /// name and reads the store files back to check the result. ProgramMembers state persists from
    /// one call to the next: ConnectOutlook fills the session, Connect fills stores and o365Store,
    /// and currentCountTrackPST and copyStatusList collect counts while items are copied. The calls
    /// must keep their order, because later ones read what earlier ones stored. MigrateAttachedPst
    /// drives a whole PST, while CopyInbox runs ProcessItems on a single folder pair.
    /// </summary>
    public class DirectItemTests
    {
        /// <summary>
        /// The class string also serves as the subject, so an ordered subject list can be compared
        /// directly with this array.
        /// </summary>
        static readonly string[] ItemClasses = { "IPM.Note", "IPM.Appointment", "IPM.Contact", "IPM.Task", "IPM.Post", "IPM.Schedule.Meeting.Request",
            "IPM.DistList", "IPM.Document.Word.Document.8", "IPM.Activity", "IPM.StickyNote", "REPORT.IPM.Note.NDR", "IPM.Sharing", "IPM.TaskRequest",
            "IPM.TaskRequest.Accept", "IPM.TaskRequest.Decline", "IPM.TaskRequest.Update", "IPM.Remote", "IPM.Note.Mobile.SMS" };

        /// <summary>
        /// ReceivedTime's minute field is the zero-padded argument, so minute 3 gives "03";
        /// LastModificationTime copies it, so the two always match.
        /// </summary>
        static XElement Item(string messageClass, string subject, int minute)
        {
            var time = new XAttribute("ReceivedTime", "2021-03-04T10:" + minute.ToString("00") + ":00");
            return new XElement("Item", new XAttribute("MessageClass", messageClass), new XAttribute("Subject", subject), time,
                new XAttribute("LastModificationTime", time.Value));
        }

        /// <summary>
        /// The xml string becomes the element's text, not child elements, so View.Value returns it
        /// unchanged for the comparisons after the migration.
        /// </summary>
        static XElement View(string name, string viewType, string saveOption, string xml)
        {
            return new XElement("View", new XAttribute("Name", name), new XAttribute("ViewType", viewType), new XAttribute("SaveOption", saveOption), xml);
        }

        /// <summary>
        /// Returns the store file's path; the Inbox comes first and the given folders follow it.
        /// </summary>
        static string Mailbox(Sandbox box, params XElement[] folders)
        {
            return box.Store("mailbox.ost", "jane.doe@contoso.com", new XAttribute("ExchangeStoreType", "olPrimaryExchangeMailbox"), Sandbox.Folder("Inbox"), folders);
        }

        /// <summary>
        /// Single throws if a name is missing or repeated at any level, so an absent target folder
        /// fails the test here; subjects come back in document order.
        /// </summary>
        static IEnumerable<string> Subjects(string storeFile, string folderPath)
        {
            var folder = XDocument.Load(storeFile).Root;
            foreach (var name in folderPath.Split('\\'))
                folder = folder.Elements("Folder").Single(f => (string)f.Attribute("Name") == name);
            return folder.Elements("Item").Select(i => (string)i.Attribute("Subject"));
        }

        // The settings Main reads for DirectItem, as the shipped settings file gives them.
        static void Settings(string moveOrCopy)
        {
            ProgramMembers.Set("moveOrCopy", moveOrCopy);
            ProgramMembers.Set("checkForExisting", "NO");
            ProgramMembers.Set("classList", "");
            ProgramMembers.Set("classAction", "Ignore");
            ProgramMembers.Set("outlookRecallMsgAction", "Ignore");
            ProgramMembers.Set("ignoreDraftsFolder", true);
            ProgramMembers.Set("useOnlineArchive", false);
            ProgramMembers.Set("usePSTNameAsSubFolder", false);
            ProgramMembers.Set("usePSTFileNameAsSubFolder", false);
            ProgramMembers.Set("subFolderName", "");
            ProgramMembers.Set("verifyOwner", false);
            ProgramMembers.Set("userVerifyConnected", false);
            ProgramMembers.Set("quotaCheck", true);
            // Only 90% of the quota counts as usable;
            // QuotaGood_RefusesWhenThePstsWouldFillTheMailboxPastItsQuota depends on this.
            ProgramMembers.Set("quotaCheckPercent", .9);
            // 100 × 1024³ bytes, i.e. 100 GiB.
            ProgramMembers.Set("targetLimit", 107374182400d);
            // Zero PST bytes pending until a test sets its own amount.
            ProgramMembers.Set("totalPSTSizeToConnect", 0L);
        }

        // What Main calls before the licence check (from ConnectOutlook on) and UpdateTargetStores after it.
        internal static void Connect()
        {
            // Must run first: GetStoreInformation and the calls after it work from the session it
            // opens.
            ProgramMembers.Call("ConnectOutlook", "Connecting to Outlook.");
            ProgramMembers.Call("GetStoreInformation");
            ProgramMembers.Call("LoadAccountAddresses");
            ProgramMembers.Call("UpdateTargetStores");
        }

        // Main's DirectItem case for the one attached PST (Program.cs, "case DirectItem"): the calls it makes, in order.
        static OBRARO_PST_Track MigrateAttachedPst()
        {
            Connect();
            // Asserted rather than branched on, so a quota refusal fails the test here instead of
            // silently skipping the copy.
            Assert.True((bool)ProgramMembers.Call("QuotaGood"));
            // The starting target, which the redirect and subfolder steps below may replace.
            var target = (MAPIFolder)ProgramMembers.Call("CheckArchiveFolder", ProgramMembers.Get<_Store>("o365Store"));
            // Single throws unless exactly one attached PST is listed.
            var store = ProgramMembers.Get<List<_Store>>("stores").Single();
            var track = (OBRARO_PST_Track)ProgramMembers.Call("CurrentTracking", store.FilePath);
            // Stored so that counts made during the copy land in the same object this method
            // returns.
            ProgramMembers.Set("currentCountTrackPST", track);
            // Counts across the whole PST tree; this gives ItemsDiscovered, which the tests check.
            ProgramMembers.Call("UpdateTrackingCounts", store.GetRootFolder(), track);
            Assert.True((bool)ProgramMembers.Call("CheckOwnerConnected", store) && (bool)ProgramMembers.Call("CheckUserVerifyConnected", store.FilePath));
            // The folder goes in an array and is read back from redirect[0], since an invoked
            // method's by-ref arguments are written back into the array.
            var redirect = new object[] { target, track };
            ProgramMembers.Call("CheckTargetRedirect", redirect);
            target = (MAPIFolder)redirect[0];
            // When both flags are set, the file-name folder is nested under the display-name
            // folder; old-mail.pst, for example, yields "old-mail".
            if (ProgramMembers.Get<bool>("usePSTNameAsSubFolder"))
                target = (MAPIFolder)ProgramMembers.Call("CheckPSTNameInArchiveFolder", target, store.DisplayName);
            if (ProgramMembers.Get<bool>("usePSTFileNameAsSubFolder"))
                target = (MAPIFolder)ProgramMembers.Call("CheckPSTNameInArchiveFolder", target, Path.GetFileNameWithoutExtension(store.FilePath));
            ProgramMembers.Call("CopyToArchive", store.GetRootFolder(), target, true, store.FilePath);
            return track;
        }

        // ProcessItems over the whole Inbox of the PST into the mailbox's Inbox, as CopyToArchive's COPY pass calls it.
        static CopyStatus CopyInbox(string pst)
        {
            ProgramMembers.Call("ConnectOutlook", "Connecting to Outlook.");
            ProgramMembers.Set("currentCountTrackPST", ProgramMembers.Call("CurrentTracking", pst));
            var session = ProgramMembers.Get<NameSpace>("session");
            // Outlook's Stores collection is 1-based; with Profile(mailbox, pst), store 1 is the
            // mailbox and store 2 the PST.
            MAPIFolder source = session.Stores[2].GetRootFolder().Folders.Cast<MAPIFolder>().Single(f => f.Name == "Inbox");
            MAPIFolder target = session.Stores[1].GetRootFolder().Folders.Cast<MAPIFolder>().Single(f => f.Name == "Inbox");
            // ProcessItems fills the CopyStatus inside the array, which is read back from args[4].
            var args = new object[] { source, target, 1, source.Items.Count + 1, new CopyStatus() };
            ProgramMembers.Call("ProcessItems", args);
            return (CopyStatus)args[4];
        }

        [Fact]
        public void DirectItem_CopiesEveryItemTypeOfAnAttachedPstIntoAMailboxFolderNamedForThePst()
        {
            // Disposing the sandbox ends the test's profile and files.
            using (var box = new Sandbox())
            {
                // The PST's Inbox shows its own table view and has a card view "Messages"; the target Inbox has a
                // "Messages" view shared by all its mail folders, which CopyFolderView keeps and adds beside it
                // a "Messages - Inbox" view for this folder.
                var compact = View("Compact", "olTableView", "olViewSaveOptionThisFolderEveryone", "<view><viewtime>1</viewtime>compact</view>");
                compact.SetAttributeValue("Current", true);
                var messages = View("Messages", "olCardView", "olViewSaveOptionThisFolderEveryone", "<view><viewtime>2</viewtime>messages</view>");
                var mailbox = Mailbox(box, Sandbox.Folder("Personal Folders", Sandbox.Folder("Inbox",
                    View("Messages", "olTableView", "olViewSaveOptionAllFoldersOfType", "<view><viewtime>3</viewtime>shared</view>"))));
                // Each item's index is its minute, so received times rise in array order.
                var pst = box.Store("personal.pst", "Personal Folders", Sandbox.Folder("Inbox", ItemClasses.Select((c, n) => Item(c, c, n)), compact, messages));
                box.Profile(mailbox, pst);
                Settings("COPY");
                ProgramMembers.Set("usePSTNameAsSubFolder", true);
                ProgramMembers.Set("copyFolderViews", true);

                var track = MigrateAttachedPst();

                // The copy keeps source order, and the PST-named folder holds the Inbox.
                Assert.Equal(ItemClasses, Subjects(mailbox, @"Personal Folders\Inbox"));
                // COPY leaves the PST's items in place.
                Assert.Equal(ItemClasses, Subjects(pst, "Inbox"));
                // The source path starts with a double backslash followed by the PST's display
                // name.
                var copyStatus = ProgramMembers.Get<CopyStatusList>("copyStatusList").statusList.Single(s => s.PSTFilePath == pst && s.SourceFolderPath == @"\\Personal Folders\Inbox");
                Assert.True(copyStatus.Completed);
                Assert.Equal(ItemClasses.Length, copyStatus.CopiedCount);
                Assert.Equal(ItemClasses.Length, track.ItemsDiscovered);
                Assert.Equal(ItemClasses.Length, track.ItemsCopied);
                var views = XDocument.Load(mailbox).Descendants("Folder").Single(f => (string)f.Attribute("Name") == "Inbox" && (string)f.Parent.Attribute("Name") == "Personal Folders").Elements("View");
                var folderView = views.Single(v => (string)v.Attribute("Name") == "Messages - Inbox");
                Assert.Equal(new[] { "olCardView", messages.Value }, new[] { (string)folderView.Attribute("ViewType"), folderView.Value });
                // The PST's current "Compact" view arrives under its own name, because the target
                // has no view called that.
                Assert.Equal(compact.Value, views.Single(v => (string)v.Attribute("Name") == "Compact").Value);

                // Counting an item over a connection to Outlook older than 30 minutes connects afresh.
                ProgramMembers.Set("lastOutlookConnection", System.DateTime.Now.AddHours(-1));
                ProgramMembers.Call("UpdateTrackingStatistics", 0f, 0f, 1f);
                // A timestamp within the last minute shows the call reconnected, since the stale
                // one was an hour old.
                Assert.True(ProgramMembers.Get<System.DateTime>("lastOutlookConnection") > System.DateTime.Now.AddMinutes(-1));
            }
        }

        [Fact]
        public void DirectItem_MoveEmptiesThePstIntoAnOnlineArchiveFolderNamedForItsFile()
        {
            using (var box = new Sandbox())
            {
                var mailbox = Mailbox(box);
                var archive = box.Store("archive.xml", "Online Archive - jane.doe@contoso.com",
                    new XAttribute("ExchangeStoreType", "olExchangeMailbox"), new XAttribute("IsDataFileStore", false));
                // Items with a reminder: the moved ones keep none.
                var items = new[] { Item("IPM.Note", "first", 1), Item("IPM.Note", "second", 2), Item("IPM.Schedule.Meeting.Request", "meeting", 3) };
                foreach (var item in items) item.SetAttributeValue("ReminderSet", true);
                var pst = box.Store("old-mail.pst", "Personal Folders", Sandbox.Folder("Inbox", items));
                box.Profile(mailbox, archive, pst);
                Settings("MOVE");
                ProgramMembers.Set("useOnlineArchive", true);
                ProgramMembers.Set("usePSTFileNameAsSubFolder", true);

                var track = MigrateAttachedPst();

                // The order is the reverse of the PST's: first, second, meeting.
                Assert.Equal(new[] { "meeting", "second", "first" }, Subjects(archive, @"old-mail\Inbox"));
                // An item with no ReminderSet attribute counts as having no reminder.
                Assert.All(XDocument.Load(archive).Descendants("Item"), i => Assert.False((bool?)i.Attribute("ReminderSet") ?? false));
                Assert.Empty(Subjects(pst, "Inbox"));
                // With useOnlineArchive set, nothing goes to the primary mailbox.
                Assert.Empty(Subjects(mailbox, "Inbox"));
                Assert.Equal(3, track.ItemsMoved);
            }
        }

        [Fact]
        public void CheckTargetRedirect_SendsThePstToTheFolderChosenForIt()
        {
            using (var box = new Sandbox())
            {
                box.Profile(Mailbox(box, Sandbox.Folder("Projects")));
                Settings("COPY");
                Connect();
                // The track's TargetFolderPath chooses the folder for this PST, overriding the
                // default archive folder.
                var track = new OBRARO_PST_Track { TargetFolderPath = @"\\jane.doe@contoso.com\Projects" };
                var args = new object[] { ProgramMembers.Call("CheckArchiveFolder", ProgramMembers.Get<_Store>("o365Store")), track };

                ProgramMembers.Call("CheckTargetRedirect", args);

                Assert.Equal(@"\\jane.doe@contoso.com\Projects", ((MAPIFolder)args[0]).FullFolderPath);
            }
        }

        [Fact]
        public void CheckForExisting_ASecondPassCopiesNothingThatIsAlreadyInTheTarget()
        {
            using (var box = new Sandbox())
            {
                var mailbox = Mailbox(box);
                var pst = box.Store("personal.pst", "Personal Folders", Sandbox.Folder("Inbox", Item("IPM.Note", "first", 1), Item("IPM.Note", "second", 2)));
                box.Profile(mailbox, pst);
                Settings("COPY");
                ProgramMembers.Set("checkForExisting", "YES");

                // CopyToArchive ends each folder by clearing the loaded target, so each pass reads the target afresh.
                ProgramMembers.Set("checkForExistingTargetFolder", "");
                // First pass: both items are new, so both are copied.
                Assert.Equal(2, CopyInbox(pst).CopiedCount);
                ProgramMembers.Set("checkForExistingTargetFolder", "");
                // Second pass: both items already sit in the target, so none is copied.
                Assert.Equal(0, CopyInbox(pst).CopiedCount);

                // No duplicates: the target holds one copy of each item, in source order.
                Assert.Equal(new[] { "first", "second" }, Subjects(mailbox, "Inbox"));
            }
        }

        [Fact]
        public void QuotaGood_RefusesWhenThePstsWouldFillTheMailboxPastItsQuota()
        {
            using (var box = new Sandbox())
            {
                // A quota of 10 KB (PR_PROHIBIT_SEND_QUOTA, 90% usable) on a mailbox holding 1000 bytes.
                var item = Item("IPM.Note", "first", 1);
                // These 1000 bytes make up the mailbox's current size.
                item.SetAttributeValue("Size", 1000);
                var mailbox = box.Store("mailbox.ost", "jane.doe@contoso.com", new XAttribute("ExchangeStoreType", "olPrimaryExchangeMailbox"),
                    new XElement("Property", new XAttribute("Name", "http://schemas.microsoft.com/mapi/proptag/0x666E0003"), 10),
                    Sandbox.Folder("Inbox", item));
                box.Profile(mailbox);
                Settings("COPY");
                Connect();

                // 1000 + 8500 = 9500 bytes, which exceeds 90% of 10 KB.
                ProgramMembers.Set("totalPSTSizeToConnect", 8500L);
                Assert.False((bool)ProgramMembers.Call("QuotaGood"));
                Assert.Equal(StatusMessage.QuotaState.Over_Quota, ProgramMembers.Get<StatusMessage>("status").Quota_State);

                // 1000 + 8000 = 9000 bytes, which stays within 90% of 10 KB.
                ProgramMembers.Set("totalPSTSizeToConnect", 8000L);
                Assert.True((bool)ProgramMembers.Call("QuotaGood"));
                Assert.Equal(StatusMessage.QuotaState.Under_Quota, ProgramMembers.Get<StatusMessage>("status").Quota_State);
            }
        }

        [Fact]
        public void SpecialClassesAndRecalledMessages_AreDeletedFromThePstAndNotCopied()
        {
            using (var box = new Sandbox())
            {
                var mailbox = Mailbox(box);
                var pst = box.Store("personal.pst", "Personal Folders", Sandbox.Folder("Inbox", Item("IPM.Outlook.Recall", "recall", 1),
                    Item("IPM.Note", "first", 2), Item("IPM.Note.Special", "special", 3), Item("IPM.Note", "second", 4)));
                box.Profile(mailbox, pst);
                Settings("COPY");
                // A pipe-separated list of classes; plain "IPM.Note" items match neither entry, so
                // they are still copied.
                ProgramMembers.Set("classList", "IPM.Note.Special|IPM.Note.Other");
                ProgramMembers.Set("classAction", "DELETE");
                ProgramMembers.Set("outlookRecallMsgAction", "DELETE");

                CopyInbox(pst);

                Assert.Equal(new[] { "first", "second" }, Subjects(mailbox, "Inbox"));
                // DELETE removes the listed class and the recall from the PST itself, not just
                // from the copy.
                Assert.Equal(new[] { "first", "second" }, Subjects(pst, "Inbox"));
            }
        }

        [Fact]
        public void DraftsAndSuggestedContacts_AreNotMigrated()
        {
            using (var box = new Sandbox())
            {
                var mailbox = Mailbox(box);
                // Drafts is skipped because ignoreDraftsFolder is true; Suggested Contacts is not
                // migrated either.
                var pst = box.Store("personal.pst", "Personal Folders", Sandbox.Folder("Drafts", Item("IPM.Note", "draft", 1)),
                    Sandbox.Folder("Suggested Contacts", Item("IPM.Contact", "suggested", 2)));
                box.Profile(mailbox, pst);
                Settings("COPY");

                var track = MigrateAttachedPst();

                Assert.Empty(XDocument.Load(mailbox).Descendants("Item"));
                // Zero shows the skipped folders are left out of the discovery count as well.
                Assert.Equal(0, track.ItemsDiscovered);
            }
        }
    }
}
