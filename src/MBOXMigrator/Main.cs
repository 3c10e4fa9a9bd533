// Stands where Xamarin.Mac's Main.cs and the storyboard stand: it loads the ViewController,
// plays the user's choices from the command line through it, presses Convert and waits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AppKit;

namespace MacMBoxExport
{
    static class MainClass
    {
        const string Usage = "usage: MBOXMigrator <type> <destination folder> <mbox file or folder>... [--pst-per-file] [--pst-split-mb N]\n"
            + "                   [--imap-host H --imap-port P --imap-user U --imap-password W]\n"
            + "types: PST EML EMLX MSG HTML MHT CSV PDF Thunderbird IMAP";

        static int Main(string[] args)
        {
            NSApplication.Init();
            ViewController controller = new ViewController();
            // Reading View runs LoadView and ViewDidLoad; every control used below is null before
            // this.
            NSView view = controller.View;

            List<string> arguments = new List<string>();
            // A flag missing its value, or a size that is not a number, throws. The list is then
            // cleared, so the usage text is printed.
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--pst-per-file":
                            controller.bSelectedCheckBox1Val = true;
                            break;
                        case "--pst-split-mb":
                            controller.bSelectedCheckBox2Val = true;
                            // Megabytes to bytes: 50 gives 52428800.
                            controller.lPSTFileSplitSize = long.Parse(args[++i]) * 1024 * 1024;
                            break;
                        case "--imap-host":
                            controller.IMAPHost = args[++i];
                            break;
                        case "--imap-port":
                            controller.IMAPPort = args[++i];
                            break;
                        case "--imap-user":
                            controller.IMAPEmail = args[++i];
                            break;
                        case "--imap-password":
                            controller.IMAPPass = args[++i];
                            break;
                        default:
                            arguments.Add(args[i]);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                arguments.Clear();
            }

            if (arguments.Count >= 3)
            {
                controller.PopupExportType.SelectItem(arguments[0]);
            }
            // Comparing the selected title with the argument catches a type name that has no item.
            // Matching is case-sensitive. With fewer than three arguments, SelectedItem is never
            // read.
            if (arguments.Count < 3 || controller.PopupExportType.SelectedItem.Title != arguments[0])
            {
                Console.WriteLine(Usage);
                return 1;
            }

            // Trailing slashes are cut so that later "/" joins give no double slash.
            string strDest = Path.GetFullPath(arguments[1]).TrimEnd('/');
            controller.strDestFilePath = strDest;
            controller.strDestFilePathTab3 = strDest;
            controller.strDestFilePathForDisplay = strDest;
            try
            {
                Directory.CreateDirectory(strDest);
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in Main");
            }

            // The three input lists are parallel: entry n of each belongs to the same mbox file,
            // so they must always grow together.
            for (int i = 2; i < arguments.Count; i++)
            {
                string strPath = Path.GetFullPath(arguments[i]).TrimEnd('/');
                if (Directory.Exists(strPath))
                {
                    controller.Tab1ShowBusyCursor();
                    string[] files = Directory.GetFiles(strPath, "*", SearchOption.AllDirectories);
                    // The ordinal sort gives the same file order on every run.
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (string strFile in files)
                    {
                        string strName = Path.GetFileName(strFile);
                        // Matching is case-sensitive. A file named directly on the command line is
                        // taken whatever its name.
                        if (strName == "mbox" || strName.EndsWith(".mbox", StringComparison.Ordinal))
                        {
                            controller.inputListFin.Add(strFile);
                            controller.inputListTab2.Add("Directory");
                            controller.RootFolder.Add(strPath);
                        }
                    }
                    controller.Tab1HideBusyCursor();
                }
                else if (File.Exists(strPath))
                {
                    controller.inputListFin.Add(strPath);
                    controller.inputListTab2.Add("File");
                    controller.RootFolder.Add("");
                }
                else
                {
                    Console.WriteLine("Not found: " + arguments[i]);
                    return 1;
                }
            }
            if (controller.inputListFin.Count == 0)
            {
                Console.WriteLine("No mbox file found.");
                return 1;
            }

            // Convert
            controller.GetSelectedExportType();
            controller.StopFlag = false;
            // This is each file's share of the 100% bar: 4 files give 25 each.
            controller.ProgressValue = 100.0 / controller.inputListFin.Count;
            controller.ShowFirstProgressBar();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Keeps the process alive on Ctrl+C and sets the stop flag instead.
                e.Cancel = true;
                controller.StopButtonClick(null);
            };
            Thread thread = new Thread(() => controller.ThreadRunFunc());
            thread.Start();
            thread.Join();
            // Returns 0 whenever the thread ends, also after a stop.
            return 0;
        }
    }
}
