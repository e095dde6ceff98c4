/*
 * Scans an opened PST file folder by folder, tallying the addresses its messages were sent from or
 * received by, and decides whether a PST file is skipped by name. ProcessEmailFolder walks one
 * folder and, if asked, its subfolders recursively. It sorts each address into shared static lists
 * by form: text containing "@", text containing "O=", or anything else; text mentioning Microsoft
 * Exchange is left out. Once a tracked address has been seen more often than the sent or received
 * limit allows, the shared countExceeded flag is set and no further messages are read at any level
 * of the walk. The same walk can count messages whose subject or body matches the SSN or credit
 * card patterns into the caller's tracking record. CheckIgnorePSTFileNames tests a file name
 * against the configured ignore patterns and marks the tracking record as excluded on a match.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using Microsoft.VisualBasic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Outlook = Microsoft.Office.Interop.Outlook;
using pstExtract = pst;
using System.Reflection;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {

        /// <summary>
        /// Tallies addresses for every message in fold, then recurses into its subfolders when
        /// searchSubs is set. countExceeded, elementCount and dPSTTrack are passed by ref, so the
        /// whole recursive walk shares one set of values and the caller sees them afterwards. The
        /// address lists it fills are static fields, also shared across calls. isSentItems picks
        /// which properties are read: the sender address for a sent items folder; otherwise the
        /// internet account name and the received-by address, with the sender as a fallback.
        /// </summary>
        private static void ProcessEmailFolder(pstExtract.Folder fold, bool isSentItems, ref bool countExceeded, ref int elementCount, bool searchSubs, ref OBRARO_PST_Track dPSTTrack)
        {
            try
            {
                // A null folder or an already exceeded limit makes the call do nothing. This is
                // how sibling and parent folders stop after a deeper call trips the limit.
                if (fold != null && countExceeded == false)
                {
                    try
                    {
                        // Each message is handled on its own. If classifying it fails, the error
                        // is logged and the sensitive information scan still runs for that
                        // message. If the enumeration itself fails, the outer catch logs it and
                        // the subfolders are still walked.
                        foreach (pstExtract.Message msg in fold.GetMessagesList())
                        {
                            // Set when an address was tallied for this message. Only the received
                            // branch reads it, to decide whether to fall back to the sender
                            // address.
                            bool addressFound = false;
                            // Diagnostic output only: logs the raw values of the four address
                            // properties at level 0, before any classification, and changes no
                            // counts.
                            if (devTesting == true)
                            {
                                if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).HasValue)
                                {
                                    WriteLogEntry(logFilePath, "Dev testing PidTagSenderEmailAddress message.", msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode(), 0);
                                }
                                if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).HasValue)
                                {
                                    WriteLogEntry(logFilePath, "Dev testing PidLidInternetAccountName message.", msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode(), 0);
                                }
                                if (msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).HasValue)
                                {
                                    WriteLogEntry(logFilePath, "Dev testing PidTagReceivedByEmailAddress by message.", msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode(), 0);
                                }
                                if (msg.GetProperty(pstExtract.MAPIProperties.PidTagEmailAddress).HasValue)
                                {
                                    WriteLogEntry(logFilePath, "Dev testing PidTagEmailAddress by message.", msg.GetProperty(pstExtract.MAPIProperties.PidTagEmailAddress).Value.Value.ToUnicode(), 0);
                                }
                            }

                            // Counted before classification, so a message that trips a limit and
                            // ends the walk is still included in elementCount.
                            elementCount += 1;
                            try
                            {
                                // Sent items folders are judged by the sender address alone. It is
                                // filed in one of three lists depending on its form, and each list
                                // is checked against the same sentFromCount limit.
                                if (isSentItems == true)
                                {
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).HasValue == true)
                                    {
                                        // A sender address containing "@" is tallied in
                                        // sentFoundSMTP.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode().Contains("@"))
                                        {
                                            try
                                            {
                                                // The lookup uses exact, case-sensitive string
                                                // equality, so the same address in different letter
                                                // case becomes separate entries; FirstOrDefault
                                                // takes the earliest entry if several match.
                                                FoundEmail foundEmail = sentFoundSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                if (foundEmail != null)
                                                {
                                                    // Only an entry that already exists is checked, so
                                                    // with sentFromCount = 3 the first three messages
                                                    // from an address bring its count to 3 and the
                                                    // fourth sets countExceeded. An entry created on
                                                    // first sight is never checked, so with
                                                    // sentFromCount = 0 the second message trips the
                                                    // limit.
                                                    if (foundEmail.FoundCount >= sentFromCount)
                                                    {
                                                        countExceeded = true;
                                                        WriteLogEntry(logFilePath, "Sent Count Exceeded", foundEmail.Email, 0);
                                                        // Returning here leaves the rest of this folder, its
                                                        // subfolders and this message's sensitive
                                                        // information scan unprocessed.
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        foundEmail.FoundCount += 1;
                                                    }
                                                }
                                                else
                                                {
                                                    // First sighting of this address: a new entry starts
                                                    // at zero and is raised to 1 before it is stored.
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    sentFoundSMTP.Add(addEmail);
                                                }
                                            }
                                            catch
                                            {
                                                // If the lookup or update throws, a new entry with
                                                // count 1 is appended without checking for an
                                                // existing entry for that address.
                                                FoundEmail addEmail = new FoundEmail()
                                                {
                                                    Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                };
                                                addEmail.FoundCount += 1;
                                                sentFoundSMTP.Add(addEmail);
                                            }
                                        }
                                    }
                                    // This test re-reads the property instead of using an else,
                                    // and requires that "@" be absent, so an address is handled by
                                    // exactly one of the two blocks.
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).HasValue == true && msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode().Contains("@") == false)
                                    {
                                        // The comparison is done in upper case, so text mentioning
                                        // Microsoft Exchange in any letter case is not tallied,
                                        // and addressFound stays unchanged.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode().ToUpper().Contains("Microsoft Exchange".ToUpper()) == false)
                                        {
                                            addressFound = true;
                                            // Non-"@" text containing "O=" (any case) goes to
                                            // sentFoundx500; anything else goes to
                                            // sentFoundNonSMTP.
                                            if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode().ToUpper().Contains("O="))
                                            {
                                                try
                                                {
                                                    // Same find, limit check, then increment or add
                                                    // sequence as the "@" case, applied to
                                                    // sentFoundx500.
                                                    FoundEmail foundEmail = sentFoundx500.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                    if (foundEmail != null)
                                                    {
                                                        if (foundEmail.FoundCount >= sentFromCount)
                                                        {
                                                            countExceeded = true;
                                                            WriteLogEntry(logFilePath, "Sent Count Exceeded", foundEmail.Email, 0);
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            foundEmail.FoundCount += 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        sentFoundx500.Add(addEmail);
                                                    }
                                                }
                                                catch
                                                {
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    sentFoundx500.Add(addEmail);
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // Same sequence again, applied to sentFoundNonSMTP
                                                    // for sender text that has neither "@" nor "O=".
                                                    FoundEmail foundEmail = sentFoundNonSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                    if (foundEmail != null)
                                                    {
                                                        if (foundEmail.FoundCount >= sentFromCount)
                                                        {
                                                            countExceeded = true;
                                                            WriteLogEntry(logFilePath, "Sent Count Exceeded", foundEmail.Email, 0);
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            foundEmail.FoundCount += 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        sentFoundNonSMTP.Add(addEmail);
                                                    }
                                                }
                                                catch
                                                {
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    sentFoundNonSMTP.Add(addEmail);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-sent folders are judged by two properties in turn, the
                                    // internet account name and then the received-by address. Both
                                    // feed the same receivedFound lists and are checked against
                                    // receivedByCount.
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).HasValue == true)
                                    {
                                        // An account name containing "@" marks the message as
                                        // having an address and is tallied in receivedFoundSMTP.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode().Contains("@"))
                                        {
                                            addressFound = true;
                                            try
                                            {
                                                FoundEmail foundEmail = receivedFoundSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()).FirstOrDefault();
                                                if (foundEmail != null)
                                                {
                                                    // As with sent addresses, an existing entry at
                                                    // receivedByCount or above ends the walk. For
                                                    // example, with receivedByCount = 2 the third
                                                    // message naming the address trips it.
                                                    if (foundEmail.FoundCount >= receivedByCount)
                                                    {
                                                        countExceeded = true;
                                                        WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        foundEmail.FoundCount += 1;
                                                    }
                                                }
                                                else
                                                {
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    receivedFoundSMTP.Add(addEmail);
                                                }
                                            }
                                            catch
                                            {
                                                FoundEmail addEmail = new FoundEmail()
                                                {
                                                    Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                };
                                                addEmail.FoundCount += 1;
                                                receivedFoundSMTP.Add(addEmail);
                                            }
                                        }
                                        // This read relies on the enclosing HasValue check. A
                                        // non-"@" name is skipped if it mentions Microsoft
                                        // Exchange; otherwise it is filed under "O=" or other.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode().Contains("@") == false)
                                        {
                                            if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode().ToUpper().Contains("Microsoft Exchange".ToUpper()) == false)
                                            {
                                                if (msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode().ToUpper().Contains("O="))
                                                {
                                                    try
                                                    {
                                                        // addressFound is set inside the try before the
                                                        // lookup, so even a failed lookup counts as an
                                                        // address found and suppresses the sender fallback.
                                                        addressFound = true;
                                                        FoundEmail foundEmail = receivedFoundx500.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()).FirstOrDefault();
                                                        if (foundEmail != null)
                                                        {
                                                            if (foundEmail.FoundCount >= receivedByCount)
                                                            {
                                                                countExceeded = true;
                                                                WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                foundEmail.FoundCount += 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FoundEmail addEmail = new FoundEmail()
                                                            {
                                                                Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                            };
                                                            addEmail.FoundCount += 1;
                                                            receivedFoundx500.Add(addEmail);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        receivedFoundx500.Add(addEmail);
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        // Text with neither "@" nor "O=" is tallied in
                                                        // receivedFoundNonSMTP under the same
                                                        // receivedByCount limit.
                                                        addressFound = true;
                                                        FoundEmail foundEmail = receivedFoundNonSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()).FirstOrDefault();
                                                        if (foundEmail != null)
                                                        {
                                                            if (foundEmail.FoundCount >= receivedByCount)
                                                            {
                                                                countExceeded = true;
                                                                WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                foundEmail.FoundCount += 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FoundEmail addEmail = new FoundEmail()
                                                            {
                                                                Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                            };
                                                            addEmail.FoundCount += 1;
                                                            receivedFoundNonSMTP.Add(addEmail);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidLidInternetAccountName).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        receivedFoundNonSMTP.Add(addEmail);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The received-by address is checked independently of the
                                    // account name. One message can therefore add to two entries,
                                    // or add twice to one entry when both properties hold the same
                                    // address, and either tally can trip the limit.
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).HasValue == true)
                                    {
                                        // Same "@", "O=" and other split as the account name,
                                        // writing to the same three received lists.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode().Contains("@"))
                                        {
                                            addressFound = true;
                                            try
                                            {
                                                // Shares receivedFoundSMTP with the account name, so
                                                // an address seen through either property
                                                // accumulates in one entry.
                                                FoundEmail foundEmail = receivedFoundSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                if (foundEmail != null)
                                                {
                                                    if (foundEmail.FoundCount >= receivedByCount)
                                                    {
                                                        countExceeded = true;
                                                        WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        foundEmail.FoundCount += 1;
                                                    }
                                                }
                                                else
                                                {
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    receivedFoundSMTP.Add(addEmail);
                                                }
                                            }
                                            catch
                                            {
                                                FoundEmail addEmail = new FoundEmail()
                                                {
                                                    Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                };
                                                addEmail.FoundCount += 1;
                                                receivedFoundSMTP.Add(addEmail);
                                            }
                                        }
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode().Contains("@") == false)
                                        {
                                            // Received-by text mentioning Microsoft Exchange is
                                            // ignored here as well.
                                            if (!msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode().ToUpper().Contains("Microsoft Exchange".ToUpper()))
                                            {
                                                if (msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode().ToUpper().Contains("O="))
                                                {
                                                    try
                                                    {
                                                        addressFound = true;
                                                        // Same sequence against receivedFoundx500 for
                                                        // received-by text containing "O=".
                                                        FoundEmail foundEmail = receivedFoundx500.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                        if (foundEmail != null)
                                                        {
                                                            if (foundEmail.FoundCount >= receivedByCount)
                                                            {
                                                                countExceeded = true;
                                                                WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                foundEmail.FoundCount += 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FoundEmail addEmail = new FoundEmail()
                                                            {
                                                                Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                            };
                                                            addEmail.FoundCount += 1;
                                                            receivedFoundx500.Add(addEmail);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        receivedFoundx500.Add(addEmail);
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        addressFound = true;
                                                        // Same sequence against receivedFoundNonSMTP.
                                                        FoundEmail foundEmail = receivedFoundNonSMTP.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                        if (foundEmail != null)
                                                        {
                                                            if (foundEmail.FoundCount >= receivedByCount)
                                                            {
                                                                countExceeded = true;
                                                                WriteLogEntry(logFilePath, "Received Count Exceeded", foundEmail.Email, 0);
                                                                return;
                                                            }
                                                            else
                                                            {
                                                                foundEmail.FoundCount += 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FoundEmail addEmail = new FoundEmail()
                                                            {
                                                                Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                            };
                                                            addEmail.FoundCount += 1;
                                                            receivedFoundNonSMTP.Add(addEmail);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        FoundEmail addEmail = new FoundEmail()
                                                        {
                                                            Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagReceivedByEmailAddress).Value.Value.ToUnicode()
                                                        };
                                                        addEmail.FoundCount += 1;
                                                        receivedFoundNonSMTP.Add(addEmail);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The sender address is used only when neither received
                                    // property led to a tally. That happens when both are absent,
                                    // or when both hold text mentioning Microsoft Exchange.
                                    if (addressFound == false)
                                    {
                                        // The fallback records any sender value, with or without
                                        // "@", in sentFoundNonSentItemsFolder. It applies no
                                        // limit, so it never sets countExceeded.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).HasValue == true)
                                        {
                                            addressFound = true;
                                            try
                                            {
                                                // Same find-or-add as elsewhere, but an existing
                                                // entry is simply incremented with no comparison
                                                // against sentFromCount.
                                                FoundEmail foundEmail = sentFoundNonSentItemsFolder.Where(a => a.Email == msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()).FirstOrDefault();
                                                if (foundEmail != null)
                                                {
                                                    foundEmail.FoundCount += 1;
                                                }
                                                else
                                                {
                                                    FoundEmail addEmail = new FoundEmail()
                                                    {
                                                        Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                    };
                                                    addEmail.FoundCount += 1;
                                                    sentFoundNonSentItemsFolder.Add(addEmail);
                                                }
                                            }
                                            catch
                                            {
                                                // If the lookup throws, a new entry with count 1 is
                                                // appended, as in the other branches.
                                                FoundEmail addEmail = new FoundEmail()
                                                {
                                                    Email = msg.GetProperty(pstExtract.MAPIProperties.PidTagSenderEmailAddress).Value.Value.ToUnicode()
                                                };
                                                addEmail.FoundCount += 1;
                                                sentFoundNonSentItemsFolder.Add(addEmail);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exmsg)
                            {
                                // Logged at level 6. The loop carries on with this message's
                                // sensitive information scan and then moves to the next message.
                                WriteLogEntry(logFilePath, "Error Processing Message.", exmsg.Message, 6);
                            }
                            // Runs for every message reached, whether or not it is in a sent items
                            // folder and whether or not its addresses were tallied.
                            if (searchForSensitiveInformation)
                            {
                                try
                                {
                                    // Each flag records a match in either the subject or the body,
                                    // so a message adds at most one to each counter however many
                                    // places match.
                                    bool SSNFound = false, CCFound = false;
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSubject).HasValue == true)
                                    {
                                        // Subjects of five characters or fewer are not scanned.
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagSubject).Value.Value.ToUnicode().Length > 5)
                                        {
                                            string subj = msg.GetProperty(pstExtract.MAPIProperties.PidTagSubject).Value.Value.ToUnicode();
                                            // Strict mode tests only SSNPattern; otherwise a match
                                            // on any of the four SSN variants counts. The
                                            // non-short-circuit | runs every regex even after one
                                            // has matched.
                                            if (searchForSensitiveInformationStrict)
                                            {
                                                if (Regex.IsMatch(subj, SSNPattern))
                                                {
                                                    SSNFound = true;
                                                }
                                            } else
                                            {
                                                if (Regex.IsMatch(subj, SSNPattern) |
                                                Regex.IsMatch(subj, SSNPatternSpaces) |
                                                Regex.IsMatch(subj, SSNPatternAllNum) |
                                                Regex.IsMatch(subj, SSNPatternWhiteSpace))
                                                {
                                                    SSNFound = true;
                                                }
                                            }
                                            


                                            // The credit card patterns are the same in both modes:
                                            // the plain, spaced and dashed forms, plus the two
                                            // AMEX layouts.
                                            if (Regex.IsMatch(subj, CreditCardPattern) |
                                            Regex.IsMatch(subj, CreditCardSpacesPattern) |
                                            Regex.IsMatch(subj, CreditCardDashesPattern) |
                                            Regex.IsMatch(subj, AMEXCreditCardSpacesPattern) |
                                            Regex.IsMatch(subj, AMEXCreditCardDashesPattern))
                                            {
                                                CCFound = true;
                                            }
                                        }
                                    }

                                    // The plain text body follows the same rules as the subject:
                                    // the same length cutoff, the same strict switch and the same
                                    // card patterns.
                                    if (msg.GetProperty(pstExtract.MAPIProperties.PidTagBody).HasValue == true)
                                    {
                                        if (msg.GetProperty(pstExtract.MAPIProperties.PidTagBody).Value.Value.ToUnicode().Length > 5)
                                        {
                                            string body = msg.GetProperty(pstExtract.MAPIProperties.PidTagBody).Value.Value.ToUnicode();
                                            if (searchForSensitiveInformationStrict)
                                            {
                                                if (Regex.IsMatch(body, SSNPattern))
                                                {
                                                    SSNFound = true;
                                                }
                                            } else
                                            {
                                                if (Regex.IsMatch(body, SSNPattern) |
                                                Regex.IsMatch(body, SSNPatternSpaces) |
                                                Regex.IsMatch(body, SSNPatternAllNum) |
                                                Regex.IsMatch(body, SSNPatternWhiteSpace))
                                                {
                                                    SSNFound = true;
                                                }
                                            }
                                            

                                            if (Regex.IsMatch(body, CreditCardPattern) |
                                            Regex.IsMatch(body, CreditCardSpacesPattern) |
                                            Regex.IsMatch(body, CreditCardDashesPattern) |
                                            Regex.IsMatch(body, AMEXCreditCardSpacesPattern) |
                                            Regex.IsMatch(body, AMEXCreditCardDashesPattern))
                                            {
                                                CCFound = true;
                                            }
                                        }
                                    }

                                    // dPSTTrack is a ref parameter, so these increments reach the
                                    // caller's record even if OBRARO_PST_Track is a value type.
                                    if (SSNFound)
                                    {
                                        dPSTTrack.SSNMessagesDiscovered += 1;
                                    }
                                    if (CCFound)
                                    {
                                        dPSTTrack.CCPatternMessagesDiscovered += 1;
                                    }
                                }
                                catch (Exception exmsg)
                                {
                                    // A scan failure is logged at level 10. A flag set before the
                                    // failure is not counted, so neither counter changes for this
                                    // message.
                                    WriteLogEntry(logFilePath, "Error searching for sensitive information", exmsg.Message, 10);
                                }
                            }
                        }
                    }
                    catch (Exception exmsg)
                    {
                        // Reached when reading the message list fails, or when an exception
                        // escapes the per-message handling. The subfolder walk below still runs.
                        WriteLogEntry(logFilePath, "Error Processing MAPI Folder", exmsg.Message, 5);
                    }
                    try
                    {
                        // The single & evaluates both sides. Subfolders are walked only while no
                        // limit has been exceeded and searchSubs is set.
                        if (countExceeded == false & searchSubs)
                        {
                            foreach (pstExtract.Folder subFold in fold.GetSubFolders())
                            {
                                // The same ref variables are handed down, so when a subfolder
                                // trips a limit, the remaining siblings return at once through the
                                // null and countExceeded check.
                                ProcessEmailFolder(subFold, isSentItems, ref countExceeded, ref elementCount, searchSubs, ref dPSTTrack);
                            }
                        }
                    }
                    catch (Exception exmsg)
                    {
                        // A failure while listing or walking subfolders is logged at level 5 and
                        // ends this level of the walk. countExceeded keeps whatever value it had
                        // reached.
                        WriteLogEntry(logFilePath, "Error Processing MAPI SubFolders", exmsg.Message, 5);
                    }
                }
            }
            catch (Exception exmsg)
            {
                // Last resort for anything not caught inside: the message and stack trace go to
                // the console as well as to the log.
                Console.WriteLine(exmsg.Message + "\r\n\r\n" + exmsg.StackTrace);
                WriteLogEntry(logFilePath, "Error Processing MAPI Folder looking for disconnected email addresses.", exmsg.Message, 5);
            }
        }

        /// <summary>
        /// Returns true when fileName matches a configured ignore pattern, after marking dPSTTrack
        /// as excluded and logging the file. Returns false when ignoring is off, when nothing
        /// matches, or when the check throws, so an error never causes a file to be skipped.
        /// </summary>
        private static bool CheckIgnorePSTFileNames(string fileName, ref OBRARO_PST_Track dPSTTrack)
        {
            try
            {
                // When arrignorePSTFileNames is set, only that list is used; the single
                // ignorePSTFileNames string is used only when the list is null.
                if (ignorePSTFiles == true)
                {
                    if (arrignorePSTFileNames != null)
                    {
                        // Each entry is a regular expression matched anywhere in the name,
                        // ignoring case. The first qualifying match decides, and the remaining
                        // patterns are not tried.
                        foreach (string fileNameFilter in arrignorePSTFileNames)
                        {
                            if (Regex.IsMatch(fileName, fileNameFilter, RegexOptions.IgnoreCase))
                            {
                                // A matching pattern of zero or one character is passed over and
                                // the next pattern is tried, so a one-letter entry never excludes
                                // a file.
                                if (fileNameFilter.Length > 1)
                                {
                                    dPSTTrack.Excluded = true;
                                    // ExcludedText is given the existing ExcludedBy value and this
                                    // reason, and its result replaces ExcludedBy.
                                    dPSTTrack.ExcludedBy = ExcludedText(dPSTTrack.ExcludedBy, "PST Name");
                                    WriteLogEntry(logFilePath, "PST ignored due to filename.", fileName, 0);
                                    return true;
                                }
                            }
                        }
                        // No pattern in the list qualified, so the file is kept.
                        return false;
                    }
                    else
                    {
                        // This single-pattern path has no length check, so any match of
                        // ignorePSTFileNames excludes the file.
                        if (Regex.IsMatch(fileName, ignorePSTFileNames, RegexOptions.IgnoreCase))
                        {
                            dPSTTrack.Excluded = true;
                            dPSTTrack.ExcludedBy = ExcludedText(dPSTTrack.ExcludedBy, "PST Name");
                            WriteLogEntry(logFilePath, "PST ignored due to filename.", fileName, 0);
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    // Ignoring by name is turned off, so this check keeps every file.
                    return false;
                }
            }
            catch (Exception exmsg)
            {
                // Logged at level 8. An invalid regular expression in the configuration, for
                // example, makes Regex.IsMatch throw here, and the file is then kept.
                WriteLogEntry(logFilePath, "Error checking PST file name against IgnorePSTFileNames.", exmsg.Message, 8);
                return false;
            }
        }

    }
}
