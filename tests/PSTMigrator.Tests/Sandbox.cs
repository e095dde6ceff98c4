// Test helpers: Program's static state reached by name (its members are private, as Main joins them), and a
// sandbox per test: a lower-case temp folder (the program tracks paths in lower case, as on Windows), the
// program's output paths and registry keys pointed into it, and a stand-in Outlook profile built from XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSTMigrator.Tests
{
    /// <summary>
    /// Every test shares this one static state, along with HKCU keys and environment variables,
    /// which is why the assembly turns off parallel runs.
    /// </summary>
    internal static class ProgramMembers
    {
        /// <summary>
        /// Program is not public, so it is reached through the assembly of a public type.
        /// </summary>
        internal static readonly Type Program = typeof(PST_Mover_for_Outlook.StatusMessage).Assembly.GetType("PST_Mover_for_Outlook.Program");
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // Calls Program's static method by name; ref/out arguments come back in args.
        internal static object Call(string name, params object[] args)
        {
            // Picks the overload by argument count only; two overloads with the same count make
            // Single throw.
            var method = Program.GetMethods(AnyStatic).Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            try { return method.Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// GetField returns null for an unknown or misspelled name, so the call then throws
        /// NullReferenceException.
        /// </summary>
        internal static void Set(string field, object value) { Program.GetField(field, AnyStatic).SetValue(null, value); }
        internal static T Get<T>(string field) { return (T)Program.GetField(field, AnyStatic).GetValue(null); }
    }

    public class Sandbox : IDisposable
    {
        /// <summary>
        /// A new GUID per test, in "N" form (lower-case hex, no dashes).
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pstmigrator-tests", Guid.NewGuid().ToString("N"));
        readonly string regRoot;
        // Program's settings as they were before the test, put back after it, so that no test's settings reach another.
        readonly Dictionary<FieldInfo, object> before = ProgramMembers.Program.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));

        /// <summary>
        /// Field initializers run before this body, so before holds the values from before these
        /// Sets. The restore is shallow: a list changed in place stays changed, and the new
        /// instances below keep tests from sharing one.
        /// </summary>
        public Sandbox()
        {
            Directory.CreateDirectory(Dir);
            // Named after the sandbox folder, so keys are unique per test and Dispose can delete
            // the whole tree.
            regRoot = @"Software\PST Migrator Tests\" + Path.GetFileName(Dir);
            ProgramMembers.Set("logFilePath", Path.Combine(Dir, "log.txt"));
            ProgramMembers.Set("statusMessagePath", Path.Combine(Dir, "status"));
            ProgramMembers.Set("nOIDMIFFolder", Path.Combine(Dir, "mif"));
            ProgramMembers.Set("auditLogFolder", Path.Combine(Dir, "audit"));
            ProgramMembers.Set("pstFilesRegPath", regRoot);
            // Each tracking key is a subkey named after its field.
            foreach (var key in new[] { "obraroPSTTrackRegPath", "obraroErrorTrackRegPath", "obraroCopyStatusRegPath", "relocateStatusRegPath", "statusMessageRegPath" })
                ProgramMembers.Set(key, regRoot + @"\" + key);
            ProgramMembers.Set("computer", Environment.MachineName);
            ProgramMembers.Set("loggedInUser", Environment.UserName);
            ProgramMembers.Set("trackingLoaded", true);
            ProgramMembers.Set("itemSleep", 0);
            ProgramMembers.Set("hashItemSleep", 0);
            ProgramMembers.Set("auditFolderTimeout", 0);
            // What Main's loop resets at its start.
            foreach (var list in new[] { "accountStores", "accountStoreFilePaths", "pstPaths", "emailAddresses", "emailNames", "stores", "pstsInFileSystem", "allAddresses", "storeList" })
                ProgramMembers.Set(list, Activator.CreateInstance(ProgramMembers.Program.GetField(list, BindingFlags.Static | BindingFlags.NonPublic).FieldType));
            ProgramMembers.Set("pstTrack", new PST_Mover_for_Outlook.OBRARO_PST_Track_List());
            ProgramMembers.Set("status", new PST_Mover_for_Outlook.StatusMessage());
            ProgramMembers.Set("errorCount", 0);
            ProgramMembers.Set("criticalErrorFound", false);
            // A fresh start: no target stores found yet (GetStoreInformation sets the online archive only while none is).
            foreach (var store in new[] { "o365Store", "o365ArchiveStore", "onlineArchiveFolder" })
                ProgramMembers.Set(store, null);
            // No profile until Profile sets one.
            Environment.SetEnvironmentVariable("OUTLOOK_PROFILE", null);
        }

        public string File(string name) { return Path.Combine(Dir, name); }

        // A file that the program writes as folder + "\" + name: on Linux one file beside the folder.
        public string Output(string folderField, string name) { return ProgramMembers.Get<string>(folderField) + "\\" + name; }

        // Writes a store file (see stubs/Outlook/StoreFile.cs) and returns its path; content: folders and attributes.
        public string Store(string fileName, string displayName, params object[] content)
        {
            // XElement.Save does not create folders; the parent must already exist.
            var path = File(fileName);
            new XElement("Store", new XAttribute("DisplayName", displayName), content).Save(path);
            return path;
        }

        // Writes the stand-in's Outlook profile (stubs/Outlook/Profile.cs) with these stores open, and points
        // OUTLOOK_PROFILE at it. The first account is an Office 365 one whose mailbox is the given mailbox store, and
        // whose online archive is the store named "Online Archive - jane.doe@contoso.com" when one is open.
        public void Profile(string mailboxPath, params string[] otherStores)
        {
            var path = File("profile.xml");
            // The mailbox comes first, then the other stores in the order given; relocation
            // asserts that order.
            new XElement("Profile",
                new XElement("Account", new XAttribute("SmtpAddress", "jane.doe@contoso.com"), new XAttribute("DeliveryStore", mailboxPath),
                    new XElement("AutoDiscoverXml", "<Autodiscover><Server>outlook.office365.com</Server><AutoDiscoverSMTPAddress>jane.doe@contoso.com</AutoDiscoverSMTPAddress>" +
                        "<AlternativeMailbox><Type>Archive</Type><DisplayName>Online Archive - jane.doe@contoso.com</DisplayName></AlternativeMailbox></Autodiscover>")),
                new[] { mailboxPath }.Concat(otherStores).Select(s => new XElement("Store", new XAttribute("Path", s)))).Save(path);
            Environment.SetEnvironmentVariable("OUTLOOK_PROFILE", path);
        }

        // Writes a store file as a PST under the folder "search", last written daysOld days ago, and points the file
        // system search there, with the age limits as Main sets them (IgnoreRecentFilesDays 2, IgnoreOldFilesDays 365).
        public string SearchPST(string fileName, int daysOld, params XElement[] content)
        {
            // Creates any subfolder in fileName, such as "archive".
            Directory.CreateDirectory(Path.GetDirectoryName(File(Path.Combine("search", fileName))));
            var path = Store(Path.Combine("search", fileName), Path.GetFileNameWithoutExtension(fileName), content);
            // Set after the write, since saving updates the time.
            System.IO.File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            // Every call points at the same folder, so one search finds all of a test's PSTs.
            ProgramMembers.Set("searchPath", File("search"));
            ProgramMembers.Set("ignoreNewerDate", DateTime.Now.AddDays(-2));
            ProgramMembers.Set("ignoreOlderDate", DateTime.Now.AddDays(-365));
            return path;
        }

        // The tracking entry of this path.
        public static PST_Mover_for_Outlook.OBRARO_PST_Track Tracked(string path) { return ProgramMembers.Get<PST_Mover_for_Outlook.OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single(t => t.Path == path); }

        public static XElement Folder(string name, params object[] content) { return new XElement("Folder", new XAttribute("Name", name), content); }

        public static XElement Mail(string subject, string from, string received)
        {
            return new XElement("Item", new XAttribute("MessageClass", "IPM.Note"), new XAttribute("Subject", subject),
                new XAttribute("SenderEmailAddress", from), new XAttribute("ReceivedTime", received));
        }

        public void Dispose()
        {
            // Fields are restored before the registry and files are removed.
            foreach (var field in before) field.Key.SetValue(null, field.Value);
            Environment.SetEnvironmentVariable("OUTLOOK_PROFILE", null);
            // false: no error when the key was never created.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(regRoot, false);
            // Only IOException is swallowed, so a file still open leaves the folder behind.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
