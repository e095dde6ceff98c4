/*
 * Checks how PST owners are matched to the Outlook account. ConnectAs writes a profile with the
 * account's mailbox and any attached PSTs, and sets the account's current user to the X500
 * address. It then connects and reads the stores and addresses. CheckDisconnectedOwners judges
 * PSTs found by the file search from their Sent Items senders, CheckOwnerConnected judges attached
 * ones, and the tracking entries record MatchedEmail and any exclusion.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    public class OwnershipTests
    {
        const string X500 = "/o=Contoso/ou=First Administrative Group/cn=Recipients/cn=jdoe";

        static XElement SentItems(string from, int count)
        {
            // Mail number i is dated 2019-07-0i at 09:00, and every mail is from the given sender.
            return Sandbox.Folder("Sent Items", Enumerable.Range(1, count).Select(i => Sandbox.Mail("Sent " + i, from, "2019-07-0" + i + "T09:00:00")));
        }

        // What Main does once Outlook is there: connect, read the stores and the account's addresses (the user's
        // Exchange address, as Outlook gives it, is the X500 one).
        static void ConnectAs(Sandbox box, params string[] attachedPSTs)
        {
            box.Profile(box.Store("mailbox.ost", "jane.doe@contoso.com"), attachedPSTs);
            var profile = XDocument.Load(box.File("profile.xml"));
            profile.Root.Element("Account").SetAttributeValue("CurrentUser", X500);
            profile.Save(box.File("profile.xml"));
            ProgramMembers.Call("ConnectOutlook", "Connecting to Outlook.");
            ProgramMembers.Call("GetStoreInformation");
            ProgramMembers.Call("LoadAccountAddresses");
        }

        [Fact]
        public void DisconnectedPSTOwnerIsReadFromItsSentItemsAndMatchedToTheAccount()
        {
            using (var box = new Sandbox())
            {
                var pst = box.SearchPST("old-mail.pst", 30, SentItems("jane.doe@contoso.com", 2));
                // A single sent mail is still enough for EmailMatched, as asserted below.
                var oneSent = box.SearchPST("one-sent.pst", 30, SentItems("jane.doe@contoso.com", 1));
                ProgramMembers.Call("FindFileSystemPSTs");
                ConnectAs(box);

                ProgramMembers.Call("CheckDisconnectedOwners");

                Assert.Equal("jane.doe@contoso.com", Sandbox.Tracked(pst).MatchedEmail);
                Assert.True(Sandbox.Tracked(pst).EmailMatched);
                Assert.False(Sandbox.Tracked(pst).Excluded);
                Assert.True(Sandbox.Tracked(oneSent).EmailMatched);
            }
        }

        [Fact]
        public void DisconnectedPSTSentFromAnotherAddressIsExcludedAndOneSentUnderTheAccountsX500IsKept()
        {
            using (var box = new Sandbox())
            {
                var other = box.SearchPST("other.pst", 30, SentItems("tom.lee@fabrikam.com", 2));
                // Sent under the X500 address that ConnectAs gives as the account's current user,
                // so this PST is not excluded.
                var x500 = box.SearchPST("x500.pst", 30, SentItems(X500, 2));
                ProgramMembers.Call("FindFileSystemPSTs");
                ConnectAs(box);

                ProgramMembers.Call("CheckDisconnectedOwners");

                // MatchedEmail holds the sender found even when it is not the account's, and the
                // exclusion reason is "Ownership Not Matched".
                Assert.Equal("tom.lee@fabrikam.com", Sandbox.Tracked(other).MatchedEmail);
                Assert.Equal("Ownership Not Matched", Sandbox.Tracked(other).ExcludedBy);
                Assert.False(Sandbox.Tracked(x500).Excluded);
            }
        }

        [Fact]
        public void AttachedPSTIsTrackedConnectedAuditedAndItsOwnerVerified()
        {
            using (var box = new Sandbox())
            {
                // Four items in all: one received in Inbox and three in Sent Items.
                // calculateTotalCounts has counted them by the time ConnectAs returns.
                var pst = box.Store("personal.pst", "Personal Folders",
                    Sandbox.Folder("Inbox", Sandbox.Mail("Q3 budget", "tom.lee@fabrikam.com", "2019-07-02T08:15:00")), SentItems("jane.doe@contoso.com", 3));
                ProgramMembers.Set("verifyOwner", true);
                ProgramMembers.Set("verifyOwnerCount", 2);
                ProgramMembers.Set("calculateTotalCounts", true);

                // The PST is tracked as Connected while ConnectAs reads the stores, so no file
                // search is run here.
                ConnectAs(box, pst);

                var track = Sandbox.Tracked(pst);
                Assert.Equal("Connected", track.ConnectionType);
                Assert.Equal(3, track.FoldersDiscovered);
                Assert.Equal(4, track.ItemsDiscovered);
                Assert.Equal("jane.doe@contoso.com", track.MatchedEmail);
                // Single shows that stores holds one entry, the PST. CheckOwnerConnected returns
                // true for it because its Sent Items are the account's.
                Assert.True((bool)ProgramMembers.Call("CheckOwnerConnected", ProgramMembers.Get<List<_Store>>("stores").Single()));
            }
        }

        [Fact]
        public void AttachedPSTOfAnotherOwnerIsExcluded()
        {
            using (var box = new Sandbox())
            {
                var pst = box.Store("personal.pst", "Personal Folders", SentItems("tom.lee@fabrikam.com", 3));
                ProgramMembers.Set("verifyOwner", true);
                ProgramMembers.Set("verifyOwnerCount", 2);
                ConnectAs(box, pst);

                // Three sent mails from another address make CheckOwnerConnected return false and
                // mark the PST excluded.
                Assert.False((bool)ProgramMembers.Call("CheckOwnerConnected", ProgramMembers.Get<List<_Store>>("stores").Single()));
                Assert.Equal("Ownership Not Matched", Sandbox.Tracked(pst).ExcludedBy);
            }
        }
    }
}
