/*
 * Reads throttling settings from the appSettings section on each call and keeps them in shared
 * static fields, raising any value below a floor and logging only when a value changes.
 * UpdateItemSleep sets itemSleep (with a higher floor when useOnlineArchive is set) and
 * desiredBandwidthKbps. CurrentPSTStats finds the stats entry for a group number in a caller-owned
 * list, adding a new entry first when none exists.
 */
using System;
using System.Linq;

using Microsoft.Win32;
using System.Collections.Generic;
using System.Configuration;
namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /// <summary>
        /// Meant to be able to be called from a loop to refresh the configured item sleep and bandwidth values.
        /// </summary>
        static bool UpdateItemSleep()
        {
#region itemSleep
            // Check for configured queue item sleep interval.
            try
            {
                // Re-reads the section from disk so edits made while the process runs are seen by
                // this call and by the bandwidth read below.
                ConfigurationManager.RefreshSection("appSettings");

                // A missing key leaves itemSleep at its current value.
                if (ConfigurationManager.AppSettings["ItemSleepMilliseconds"] != null)
                {
                    // We only want a log when it has changed.  This may not be good running threaded.     
                    if (int.Parse(ConfigurationManager.AppSettings["ItemSleepMilliseconds"]) != itemSleep)
                    {
                        // The stored value is the clamped one, so a setting below the floor
                        // differs from it on every call and is clamped and logged again each time.
                        // For example, "300" without online archive becomes 400 on each refresh.
                        itemSleep = int.Parse(ConfigurationManager.AppSettings["ItemSleepMilliseconds"]);

                        if (useOnlineArchive)
                        {
                            // With online archive the floor is 1200: a setting of "1000" becomes
                            // 1200, while "1500" is kept as is.
                            if (itemSleep < 1200)
                            {
                                itemSleep = 1200;
                                WriteLogEntry(Program.logFilePath, "Item Sleep Configured - Setting too high using online archive migration value.", itemSleep.ToString(), 0);
                            }
                            else
                            {
                                WriteLogEntry(Program.logFilePath, "Item Sleep Configured", itemSleep.ToString(), 0);
                            }
                        }
                        else
                        {
                            if (itemSleep < 400)
                            {
                                itemSleep = 400;
                                WriteLogEntry(Program.logFilePath, "Item Sleep Configured - Setting too high using default value.", itemSleep.ToString(), 0);
                            }
                            else
                            {
                                WriteLogEntry(Program.logFilePath, "Item Sleep Configured", itemSleep.ToString(), 0);
                            }

                        }
                    }
                }

                
            }
            catch (Exception ex)
            {
                // A failed parse (for example a non-numeric value) lands here and gives 1200 with
                // online archive, otherwise 800.
                itemSleep = useOnlineArchive ? 1200 : 800;
                WriteLogEntry(Program.logFilePath, "Error updating ItemSleep - Using default of " + itemSleep.ToString(), ex.Message, 8);
            }

            #endregion

            #region b/w throttling
            // Check for configured bandwidth limitation for PST downloads
            try
            {
                // Unlike the item sleep key, a missing bandwidth key resets the value to 4096 and
                // logs on every call.
                if (ConfigurationManager.AppSettings["DesiredBandwidthKbps"] != null)
                {
                    // As with item sleep, a log entry is written only when the parsed value
                    // differs from the stored one.
                    if (desiredBandwidthKbps != int.Parse(ConfigurationManager.AppSettings["DesiredBandwidthKbps"]))
                    {
                        desiredBandwidthKbps = int.Parse(ConfigurationManager.AppSettings["DesiredBandwidthKbps"]);

                        // Values under 20 kbps, including zero and negatives, are raised to 20.
                        if (desiredBandwidthKbps < 20)
                        {
                            desiredBandwidthKbps = 20;
                            WriteLogEntry(Program.logFilePath, "DesiredBandwidthKbps set to low.  Using default minimum.", desiredBandwidthKbps.ToString() + " kbps", 10);
                        }
                        else
                        {
                            WriteLogEntry(Program.logFilePath, "DesiredBandwidthKbps configured", desiredBandwidthKbps.ToString() + " kbps", 0);
                        }

                    }
                }
                else
                {
                    desiredBandwidthKbps = 4096;
                    WriteLogEntry(Program.logFilePath, "Could not read DesiredBandwidthKbps.  Setting default.", desiredBandwidthKbps.ToString() + " kbps", 10);

                }
            }
            catch (Exception ex)
            {
                // A parse failure falls back to 4096 kbps.
                desiredBandwidthKbps = 4096;
                WriteLogEntry(Program.logFilePath, "Error setting DesiredBandwidthKbps. Default value of " + desiredBandwidthKbps.ToString() + " will be used.", ex.Message, 10);
            }
            #endregion

            // False is returned on every path, so the result carries no information about success.
            return false;
        }

        #region Mif Stats Records Management

        /// <summary>
        /// Returns the most recent PSTStats object for a given PST file.  If no PSTStats object exists for a PST then a new PSTStats entry  will be created within the {list}
        /// </summary>
        static MifPSTStats CurrentPSTStats(int groupNumber, string userName, ref List<MifPSTStats> mifStatsList)
        {
            try
            {
                // Matching is by GroupNumber alone, and the first match is returned. userName is
                // only used when a new entry is created.
                MifPSTStats result = mifStatsList.Where(stats => stats.GroupNumber == groupNumber).FirstOrDefault();

                // No Mif records exist
                if (result == null)
                {
                    // The new entry is appended to the caller's list, so the caller sees it after
                    // the call.
                    MifPSTStats newMifStats = new MifPSTStats() {GroupNumber = groupNumber, UserName = userName};
                    mifStatsList.Add(newMifStats);
              
                    // The recursive call finds the entry just added and returns that same
                    // instance.
                    return CurrentPSTStats(newMifStats.GroupNumber, newMifStats.UserName, ref mifStatsList);
                }
                else
                {
                    return result;
                }
            }
            catch
            {
                // After any exception in the lookup, a fresh entry is appended and the lookup is
                // retried through the same recursive path.
                MifPSTStats newMifStats = new MifPSTStats() {GroupNumber = groupNumber, UserName = userName};
                mifStatsList.Add(newMifStats);
                return CurrentPSTStats(newMifStats.GroupNumber, newMifStats.UserName, ref mifStatsList);
            }
        }

        #endregion
    }
}
