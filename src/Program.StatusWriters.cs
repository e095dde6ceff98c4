/*
 * Saves the program's in-memory tracking state into the registry and, for several lists, also into
 * XML files named after the computer and logged-in user. WriteRegLAEPSTTrack is the main entry: it
 * writes the PST tracking object plus computed totals, refreshes shared figures used for the
 * disconnect message, then calls the HKLM copy writer and the WS1 summary writer. The methods
 * share static state such as pstTrack, status, timeLeft and the path settings, and most write
 * results back into fields as well as storage. Each method catches and logs its own exceptions and
 * returns false on every path, so the return value cannot signal success.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Diagnostics;

namespace PST_Mover_for_Outlook
{
	internal partial class Program
	{
		//routine to write out pst tracking
		public static bool WriteRegLAEPSTTrack(string obraroPSTTrackRegPathSub)
		{
			// The block below runs only while trackingLoaded is true. Otherwise only the skip
			// message is logged, and the HKLM and WS1 calls at the end still get their chance to
			// run. Any exception from the writes is logged at level 7 with its stack trace, and
			// that also skips those later calls.
			try
			{
				if (pstTrack.obraroTrackPSTs.Count >= 0 && trackingLoaded)
				{
					Registry myReg = new Registry
					{
						LogFilePath = logFilePath
					};
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					// The whole pstTrack object is stored as one serialized XML string under the
					// value named by obraroPSTTrackRegText, alongside the flat totals written
					// below.
					myReg.RegWriteString(obraroPSTTrackRegPathSub, obraroPSTTrackRegText, xmlTasks.SerializeObject(pstTrack));
					WriteOBRARO_PST_Track();
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "PerItemTransferTime", perItemTransferTimeStandard.ToString());

					// Where is lazy, so each Sum below enumerates the list again. ConnectionType
					// is compared by exact, case-sensitive string match, so a PST with any other
					// value is counted in neither the Connected nor the Disconnected totals.
					var connectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Connected");
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsMovedConnected", connectedPsts.Sum(x => x.ItemsMoved).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsDiscoveredConnected", connectedPsts.Sum(x => x.ItemsDiscovered).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsToGoConnected", connectedPsts.Sum(x => x.ItemsToGo).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalErrorsConnected", connectedPsts.Sum(x => x.ErrorCount).ToString());

					//there are cases where someone has opened their pst while OBRARO was processing.
					//The ratio changes, and the estimated time left fails
					var seconds = 0.0;

					try
					{
						//This is the number in seconds it takes to process one item.
						var timePerItem = perItemTransferTimeStandard;

						//This is our sum we use to compare to zero.
						if (connectedPsts.Sum(x => x.ItemsToGo) > 0)
						{
							// Only connected PSTs feed the estimate. Example: 1,200 items to go at
							// a per-item time of 0.5 gives 600 seconds, formatted as
							// 00h:10m:00s:000ms.
							seconds = Math.Round(connectedPsts.Sum(x => x.ItemsToGo) * timePerItem, 0);
							// 3.1536E+09 seconds is 100 years of 365 days, which keeps
							// TimeSpan.FromSeconds well inside its range. Outside (0, that limit),
							// neither timeLeft nor the registry value is updated.
							if (seconds > 0 && seconds < 3.1536E+09)
							{
								var t = TimeSpan.FromSeconds(seconds);
								// Hours come from TotalHours cast to int, so they do not wrap at
								// 24: 90,000 seconds prints as 25h:00m:00s:000ms. D2 pads to at
								// least two digits, and longer hour counts print in full.
								timeLeft = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
								myReg.RegWriteString(obraroPSTTrackRegPathSub, "EstimatedRemainingRunTimeConnected", timeLeft);
							}
						}
						else
						{
							// When nothing is left, only the shared timeLeft field is reset.
							// EstimatedRemainingRunTimeConnected is not rewritten in this branch.
							timeLeft = "00h:00m:00s:000ms";
						}
					}
					catch (Exception ex)
					{
						// A failure in the estimate is logged at level 9 with the seconds value
						// reached so far. It does not stop the remaining totals from being
						// written.
						WriteLogEntry(logFilePath, "Error estimating time left.  Seconds value: " + seconds.ToString(), ex.Message, 9);
					}

					var disconnectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Disconnected");
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsMovedDisconnected", disconnectedPsts.Sum(x => x.ItemsMoved).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsDiscoveredDisconnected", disconnectedPsts.Sum(x => x.ItemsDiscovered).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalItemsToGoDisconnected", disconnectedPsts.Sum(x => x.ItemsToGo).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "TotalErrorsDisconnected", disconnectedPsts.Sum(x => x.ErrorCount).ToString());

					// Found counts every tracked PST. The flags counted after it are independent,
					// so one PST can be counted in both Processed and Deleted.
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_Found", pstTrack.obraroTrackPSTs.Count().ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_Processed", pstTrack.obraroTrackPSTs.Count(x => x.Processed).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_Disconnected", pstTrack.obraroTrackPSTs.Count(x => x.Disconnected).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_Deleted", pstTrack.obraroTrackPSTs.Count(x => x.Deleted).ToString());
					// An excluded PST counts only when exclusions were not overridden and it was
					// not processed anyway. Each breakdown below adds a substring test on
					// ExcludedBy, so a PST whose ExcludedBy holds several reasons appears in
					// several breakdowns.
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_Excluded_Total", pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByTimestamp",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("TimeStamp")).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByOwnerMismatch",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("Owner")).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByName",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("PST Name")).ToString());
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByReadIssue",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("PST Open Error"))
							.ToString());
					// Because | binds tighter than &&, this reads as the three exclusion
					// conditions AND (Read Count Error | Read Items Error). Both Contains calls
					// run for each candidate, since | does not short-circuit.
					myReg.RegWriteString(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByLikelyEmpty",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("Read Count Error") |
						x.ExcludedBy.Contains("Read Items Error")).ToString());
					//write out the stats for the disconnect message
					try
					{
						// These shared fields feed the disconnect message and are refreshed only
						// in this method, not in the HKLM variant.
						PSTCountMigrated = pstTrack.obraroTrackPSTs.Count(x => x.Processed);
						PSTsSizeMigrated = pstTrack.obraroTrackPSTs.Where(x => x.Processed).Sum(x => x.InitialFileSize);
						// The summed InitialFileSize is divided by 1024 three times and rounded to
						// four places: 5,368,709,120 becomes 5. A sum of zero is left as is.
						if (PSTsSizeMigrated > 0) { PSTsSizeMigrated = Math.Round(PSTsSizeMigrated / 1024 / 1024 / 1024, 4); }
						// These count PSTs with at least one matching message, not the number of
						// messages.
						status.PstsWithSSNInfo = pstTrack.obraroTrackPSTs.Count(x => x.SSNMessagesDiscovered > 0);
						status.PstsWithCCInfo = pstTrack.obraroTrackPSTs.Count(x => x.CCPatternMessagesDiscovered > 0);
					}
					catch (Exception ex)
					{
						// Logged at level 10; by this point the registry values above have already
						// been written.
						WriteLogEntry(logFilePath, "Error updating stats for disconnect message.", ex.Message, 10);
					}
				}
				else
				{
					WriteLogEntry(logFilePath, "No PST tracking information found.", "Skipped writing tracking object.", 0);
				}

				//allows the collection of the OBRARO_PST tracking registry
				if (copyTrackingRegistry)
				{ WriteRegLAEPSTTrackHKLM(copyTrackingRegistryPath); }
				//write to the Workspace One Registry
				if (trackingLoaded & wS1StatusRegistryPath.Length > 4)
				{
					// The WS1 summary needs trackingLoaded and a wS1StatusRegistryPath longer than
					// four characters, and the single & evaluates both sides. The HKLM copy above
					// runs whenever copyTrackingRegistry is set and makes its own trackingLoaded
					// check.
					WriteRegWS1HKLM(wS1StatusRegistryPath);
				}
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing OBRARO PST tracking registry information.", ex.Message + ex.StackTrace, 7);
			}

			return false;
		}

		/// <summary>
		/// Mirrors WriteRegLAEPSTTrack for the copy path, using RegWriteStringHKLM to write the
		/// same XML, totals, estimate and exclusion counts. Unlike it, this method skips
		/// WriteOBRARO_PST_Track, leaves the disconnect-message fields alone and does not call the
		/// WS1 writer. Changes to the stats in one method need the same change in the other to keep
		/// both locations consistent.
		/// </summary>
		public static bool WriteRegLAEPSTTrackHKLM(string obraroPSTTrackRegPathSub)
		{
			try
			{
				if (pstTrack.obraroTrackPSTs.Count >= 0 && trackingLoaded)
				{
					Registry myReg = new Registry
					{
						LogFilePath = logFilePath
					};
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, obraroPSTTrackRegText, xmlTasks.SerializeObject(pstTrack));
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "PerItemTransferTime", perItemTransferTimeStandard.ToString());

					var connectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Connected");
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsMovedConnected", connectedPsts.Sum(x => x.ItemsMoved).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsDiscoveredConnected", connectedPsts.Sum(x => x.ItemsDiscovered).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsToGoConnected", connectedPsts.Sum(x => x.ItemsToGo).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalErrorsConnected", connectedPsts.Sum(x => x.ErrorCount).ToString());

					//there are cases where someone has opened their pst while OBRARO was processing.
					//The ratio changes, and the estimated time left fails
					var seconds = 0.0;

					try
					{
						//This is the number in seconds it takes to process one item.
						var timePerItem = perItemTransferTimeStandard;

						//This is our sum we use to compare to zero.
						if (connectedPsts.Sum(x => x.ItemsToGo) > 0)
						{
							// Same estimate as in WriteRegLAEPSTTrack, and it writes to the shared
							// timeLeft field again.
							seconds = Math.Round(connectedPsts.Sum(x => x.ItemsToGo) * timePerItem, 0);
							if (seconds > 0 && seconds < 3.1536E+09)
							{
								var t = TimeSpan.FromSeconds(seconds);
								timeLeft = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
								myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "EstimatedRemainingRunTimeConnected", timeLeft);
							}
						}
						else
						{
							timeLeft = "00h:00m:00s:000ms";
						}
					}
					catch (Exception ex)
					{
						WriteLogEntry(logFilePath, "Error estimating time left.  Seconds value: " + seconds.ToString(), ex.Message, 9);
					}

					var disconnectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Disconnected");
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsMovedDisconnected", disconnectedPsts.Sum(x => x.ItemsMoved).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsDiscoveredDisconnected", disconnectedPsts.Sum(x => x.ItemsDiscovered).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalItemsToGoDisconnected", disconnectedPsts.Sum(x => x.ItemsToGo).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "TotalErrorsDisconnected", disconnectedPsts.Sum(x => x.ErrorCount).ToString());

					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_Found", pstTrack.obraroTrackPSTs.Count().ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_Processed", pstTrack.obraroTrackPSTs.Count(x => x.Processed).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_Disconnected", pstTrack.obraroTrackPSTs.Count(x => x.Disconnected).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_Deleted", pstTrack.obraroTrackPSTs.Count(x => x.Deleted).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_Excluded_Total", pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByTimestamp",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("TimeStamp")).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByOwnerMismatch",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("Owner")).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByName",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("PST Name")).ToString());
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByReadIssue",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("PST Open Error"))
							.ToString());
					// Same precedence as the other variant: the two error-text tests are ORed,
					// then ANDed with the exclusion conditions.
					myReg.RegWriteStringHKLM(obraroPSTTrackRegPathSub, "Stats_PSTs_ExcludedByLikelyEmpty",
						pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed && x.ExcludedBy.Contains("Read Count Error") |
						x.ExcludedBy.Contains("Read Items Error")).ToString());
				}
				else
				{
					WriteLogEntry(logFilePath, "No PST tracking information found.", "Skipped writing tracking object.", 0);
				}

			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing OBRARO PST tracking registry information.", ex.Message + ex.StackTrace, 7);
			}

			return false;
		}

		/// <summary>
		/// Builds three readable summaries from status and pstTrack and writes them as Status,
		/// PSTStats and PSTList under regPath. Each string passes through CheckStringSize and then
		/// WS1ReplaceStrings with the wS1ReplaceStrings setting. It reads status, so status must
		/// already be populated.
		/// </summary>
		public static bool WriteRegWS1HKLM(string regPath)
		{
			//this methods writes all the WS1 registry information - it must be run after the reg has been loaded.
			try
			{
				var ourStatus = status.UserName + " - " + status.LastStatus +
					" -- Licensed - " + status.LicenseStatus +
					" -- Quota - " + status.Quota_State +
					" -- Audit - " + status.AuditState +
					" -- Migration - " + status.MigrationState +
					" -- Removal - " + status.RemovalState;
				var ourStats = "No PSTs discovered yet";
				if (pstTrack.obraroTrackPSTs.Count >= 0)
				{
					// Left To Migrate is Found minus Processed minus the unprocessed,
					// non-overridden exclusions: 10 found, 4 processed and 3 excluded leaves 3.
					// Deleted PSTs are not subtracted, and an excluded PST with override set
					// counts as left.
					ourStats = "Found - " + pstTrack.obraroTrackPSTs.Count().ToString() +
						" -- Excluded - " + pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed).ToString() +
						" -- Processed - " + pstTrack.obraroTrackPSTs.Count(x => x.Processed).ToString() +
						" -- Left To Migrate - " + (pstTrack.obraroTrackPSTs.Count() - pstTrack.obraroTrackPSTs.Count(x => x.Processed) - pstTrack.obraroTrackPSTs.Count(x => x.Excluded && !x.OverrideExclusions && !x.Processed)).ToString() +
						" -- Removed - " + pstTrack.obraroTrackPSTs.Count(x => x.Deleted).ToString();
				}
				else
				{
					ourStats = "No PSTs discovered";
				}
				//this is the unique list of names
				var ourList = "No PSTs discovered";
				if (pstTrack.obraroTrackPSTs.Count >= 0)
				{
					ourList = "";
					string lastState;
					// Produces one line per tracked entry, each ending in CRLF, in list order.
					foreach (var a in pstTrack.obraroTrackPSTs)
					{
						// Later checks overwrite earlier ones, giving the order Deleted, Detached,
						// Migrated, Excluded, Found. A PST that is both migrated and deleted shows
						// as Deleted with its timestamp.
						lastState = "Found";
						if (a.Excluded) { lastState = "Excluded by " + a.ExcludedBy; }
						if (a.Processed) { lastState = "Migrated"; }
						if (a.Disconnected) { lastState = "Detached"; }
						if (a.Deleted) { lastState = "Deleted " + a.DeleteTimeStamp.ToString(); }
						ourList = ourList + a.Name + " - Last Size - " + a.LastFileSize.ToString() + " -- Last State - " + lastState + "\r\n";
					}
				}

				Registry myReg = new Registry { LogFilePath = logFilePath };
				// The size check runs on the text as built, before the replacements are applied to
				// it.
				myReg.RegWriteStringHKLM(regPath, "Status", myReg.WS1ReplaceStrings(CheckStringSize(ourStatus, 1048576), wS1ReplaceStrings));
				myReg.RegWriteStringHKLM(regPath, "PSTStats", myReg.WS1ReplaceStrings(CheckStringSize(ourStats, 1048576), wS1ReplaceStrings));
				myReg.RegWriteStringHKLM(regPath, "PSTList", myReg.WS1ReplaceStrings(CheckStringSize(ourList, 1048576), wS1ReplaceStrings));
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing WS1 registry data.", ex.Message, 7);
			}
			return false;
		}

		/// <summary>
		/// Counts each char as two bytes and replaces an oversized string with a short notice
		/// instead of truncating it. With maxSize 1,048,576, a 600,000-character string (1,200,000
		/// bytes) becomes "String over 1048576 bytes.", while 524,288 characters pass unchanged.
		/// </summary>
		private static string CheckStringSize(string s, int maxSize)
		{
			try
			{
				if ((s.Length * 2) > maxSize) { return "String over " + maxSize.ToString() + " bytes."; }
				else { return s; }
			}
			catch
			{
				// A null s makes s.Length throw, and this catch returns s, so null passes through
				// as null.
				return s;
			}
		}

		//routine to write out copy status
		private static bool WriteOBRAROCopyStatus()
		{
			// Saves copyStatusList as XML in the registry under obraroCopyStatusRegPath and as
			// <computer>.<loggedInUser>.CopyStatus.xml in statusMessagePath, calling CheckFSFolder
			// on that folder first. The object is serialized once for each target.
			try
			{
				if (copyStatusList.statusList.Count >= 0)
				{
					Registry myReg = new Registry();

					myReg.LogFilePath = logFilePath;
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteString(obraroCopyStatusRegPath, obraroCopyStatusRegText, xmlTasks.SerializeObject(copyStatusList));
					CheckFSFolder(statusMessagePath);
					// File.WriteAllText replaces any existing file of that name, so only the
					// latest snapshot per computer and user is kept.
					File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".CopyStatus.xml", xmlTasks.SerializeObject(copyStatusList));
				}
				else
				{
					WriteLogEntry(logFilePath, "No copy status information found.", "", 0);
				}
			}
			catch (Exception ex)
			{
				// Both writes share one try, so an exception in the registry write also skips the
				// file.
				WriteLogEntry(logFilePath, "Error writing copy status registry information.", ex.Message, 7);
			}

			return false;
		}

		//routine to write out error tracking
		private static bool WriteErrorTracking()
		{
			// Uses the same registry-plus-file pattern for errorTrack, but only while trackErrors
			// is set. With it off, nothing is written or logged.
			try
			{
				if (trackErrors)
				{
					if (errorTrack.errorList.Count >= 0)
					{
						var myReg = new Registry();

						myReg.LogFilePath = logFilePath;
						//write out the object xml to the registry
						var xmlTasks = new XML_Tasks();
						myReg.RegWriteString(obraroErrorTrackRegPath, obraroErrorTrackRegText, xmlTasks.SerializeObject(errorTrack));
						CheckFSFolder(statusMessagePath);
						File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".ErrorTracking.xml", xmlTasks.SerializeObject(errorTrack));
					}
					else
					{
						WriteLogEntry(logFilePath, "No error tracking information found.", "", 0);
					}
				}
			}
			catch (Exception ex)
			{
				// This log text matches the one in WriteOBRAROCopyStatus, so entries from the two
				// methods look alike in the log.
				WriteLogEntry(logFilePath, "Error writing copy status registry information.", ex.Message, 7);
			}

			return false;
		}

		/// <summary>
		/// Same pattern for relocateList, stored under relocateStatusRegPath and in a file ending
		/// in RelocatePSTStatus.xml.
		/// </summary>
		private static bool WriteCurrentRelocateStatus()
		{
			try
			{
				if (relocateList.relocatePSTs.Count >= 0)
				{
					Registry myReg = new Registry();

					myReg.LogFilePath = logFilePath;
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteString(relocateStatusRegPath, relocateStatusRegText, xmlTasks.SerializeObject(relocateList));
					CheckFSFolder(statusMessagePath);
					File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".RelocatePSTStatus.xml", xmlTasks.SerializeObject(relocateList));
				}
				else
				{
					WriteLogEntry(logFilePath, "No relocate PST status information found.", "", 0);
				}
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing relocate PST status information.", ex.Message, 7);
			}

			return false;
		}

		/// <summary>
		/// Sets status.CustomFormCount before the writes, so the count is kept even if the registry
		/// or file write then fails. Stores the XML under statusMessageRegPath with the value name
		/// customFormsRegText.
		/// </summary>
		private static bool WriteCustomForms()
		{
			try
			{
				if (customForms.obraroCustomForms.Count >= 0)
				{
					status.CustomFormCount = customForms.obraroCustomForms.Count;
					Registry myReg = new Registry();
					myReg.LogFilePath = logFilePath;
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteString(statusMessageRegPath, customFormsRegText, xmlTasks.SerializeObject(customForms));
					CheckFSFolder(statusMessagePath);
					File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".CustomForms.xml", xmlTasks.SerializeObject(customForms));
				}
				else
				{
					WriteLogEntry(logFilePath, "No custom form information found.", "", 0);
				}
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing custom form information.", ex.Message, 7);
			}

			return false;
		}

		/// <summary>
		/// Add-ins share statusMessageRegPath with custom forms and issues, and only the value name
		/// addinsRegText tells them apart. Its log messages reuse the custom-form wording.
		/// </summary>
		private static bool WriteAddins()
		{
			try
			{
				if (addIns.obraroAddins.Count >= 0)
				{
					Registry myReg = new Registry();
					myReg.LogFilePath = logFilePath;
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteString(statusMessageRegPath, addinsRegText, xmlTasks.SerializeObject(addIns));
					CheckFSFolder(statusMessagePath);
					File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".AddIns.xml", xmlTasks.SerializeObject(addIns));
				}
				else
				{
					WriteLogEntry(logFilePath, "No custom form information found.", "", 0);
				}
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing custom form information.", ex.Message, 7);
			}

			return false;
		}

		/// <summary>
		/// Same pattern for newOutIssues, stored in the value issuesRegText and in a file ending in
		/// NewOutlookIssues.xml.
		/// </summary>
		private static bool WriteIssues()
		{
			try
			{
				if (newOutIssues.obraroNewOutlookIssues.Count >= 0)
				{
					Registry myReg = new Registry();
					myReg.LogFilePath = logFilePath;
					//write out the object xml to the registry
					var xmlTasks = new XML_Tasks();
					myReg.RegWriteString(statusMessageRegPath, issuesRegText, xmlTasks.SerializeObject(newOutIssues));
					CheckFSFolder(statusMessagePath);
					File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".NewOutlookIssues.xml", xmlTasks.SerializeObject(newOutIssues));
				}
				else
				{
					WriteLogEntry(logFilePath, "No New Outlook Issues found.", "", 0);
				}
			}
			catch (Exception ex)
			{
				WriteLogEntry(logFilePath, "Error writing New Outlook Issues information.", ex.Message, 7);
			}

			return false;
		}
	}
}
