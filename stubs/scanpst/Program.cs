// Stand-in for the Inbox Repair Tool (scanpst.exe), as ScanPST starts it:
//   scanpst.exe -file "x.pst" [-backupfile "x.bak"] -silent -rescan N [-log replace]
// It copies the PST to the backup file when asked, checks that the stand-in store file (XML) reads whole,
// writes the log next to the PST (x.log, also to stdout) and exits with scanpst's codes:
// 0 no errors, 2 errors it cannot fix, 11 no write permission, 1020 internal error.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace ScanPst
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string file = Arg(args, "-file"), backupFile = Arg(args, "-backupfile"), rescan = Arg(args, "-rescan") ?? "1";
            if (file == null || !File.Exists(file))
            {
                Console.Error.WriteLine("File not found: " + file);
                return 1020;
            }
            StringBuilder log = new StringBuilder("Inbox Repair Tool (stand-in)\r\nFile: " + file + "\r\nStart Repairing\r\n");
            int exitCode = 0;
            try
            {
                if (backupFile != null)
                {
                    File.Copy(file, backupFile, true);
                    log.Append("Backup made: " + backupFile + "\r\n");
                }
                using (FileStream pst = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    new XmlDocument().Load(pst);
                }
                log.Append("Scanned " + rescan + " time(s): no errors found.\r\nFinished Repairing\r\n");
            }
            catch (UnauthorizedAccessException e)
            {
                log.Append("No write permission: " + e.Message + "\r\n");
                exitCode = 11;
            }
            catch (XmlException e)
            {
                log.Append("Errors found that cannot be repaired: " + e.Message + "\r\n");
                exitCode = 2;
            }
            catch (IOException e)
            {
                log.Append("Internal error: " + e.Message + "\r\n");
                exitCode = 1020;
            }
            if (Arg(args, "-log") != null)
            {
                File.WriteAllText(Path.ChangeExtension(file, ".log"), log.ToString());
            }
            Console.Write(log);
            return exitCode;
        }

        private static string Arg(string[] args, string name)
        {
            int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
