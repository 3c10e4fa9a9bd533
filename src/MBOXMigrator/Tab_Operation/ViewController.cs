/*
 * Handles the end of an mbox export run, maps between numeric export-format codes and their popup
 * labels, toggles the busy indicators, resets per-run counters and counts the messages in the
 * current input file. A run starts with ThreadInitialization, which zeroes the counters and clears
 * the per-file lists. GetTotalMailsCount then reads the file at index iFileCount in inputListFin,
 * stores its message count and derives a per-mail progress step. When the run ends,
 * OnExportComplete or OnExportCompleteInCaseOfError fills the progress bar, shows modal alerts and
 * may open the saving log and the destination folder. Most methods catch exceptions and write them
 * to Log instead of rethrowing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Aspose.Email.Storage.Mbox;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        #region On Export Complete
        /// <summary>
        /// Called after a run finishes or is stopped; StopFlag picks which of the two alerts is
        /// shown, and both share the same follow-up steps.
        /// </summary>
        public void OnExportComplete()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;
                // The Stop button now serves as the report button, since nothing is left to stop.
                StopButton.Title = "Show Report";
                Tab4ProgressBar.DoubleValue = 100.0;

                NSAlert Alert;
                // StopFlag true means the user aborted, so the caution icon and abort text are
                // used even though some files may already have been written.
                if (StopFlag == true)
                {
                    Alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "MBox file conversion aborted. Please check destination folder " + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Conversion Aborted"
                    };
                }
                else
                {
                    Alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "MBox file conversion completed successfully. Please check destination folder " + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Conversion Complete"
                    };
                }
                Alert.AddButton("Ok");
                Alert.AddButton("Cancel");
                // RunModal blocks until a button is pressed; AppKit numbers the buttons from 1000
                // in the order they were added, so "Ok" returns 1000 and "Cancel" returns 1001.
                nint result = Alert.RunModal();

                // Alert for demo edition
                if (strProductType == "1")
                {
                    NSAlert AlertDemo = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "This will convert first 25 mails in trial edition. Purchase licensed edition for converting all data.",
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Trial version"
                    };
                    // The trial notice is shown only when the product type string is "1", and only
                    // after the main alert is closed, whichever button was pressed.
                    AlertDemo.RunModal();
                }

                // Only "Ok" (1000) opens the saving log, which is looked for in a fixed folder
                // under the user's Desktop.
                if (result == 1000)
                {
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/SyriRa/MBOXMigrator/SavingLog.txt");
                }

                // Code 9 is IMAP in GetExportTypeString, so there is no local destination folder
                // to open for it; every other format opens strDestFilePath.
                if (iExportType != 9)
                {
                    Process.Start(strDestFilePath);
                }
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in OnExportComplete func");
            }
        }
        #endregion

        #region On Export Complete In Case Of Error
        /// <summary>
        /// Same flow as OnExportComplete, but with a fixed error alert and no StopFlag check, so
        /// the caution text is shown even if the run was not stopped by the user.
        /// </summary>
        public void OnExportCompleteInCaseOfError()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;
                StopButton.Title = "Show Report";
                Tab4ProgressBar.DoubleValue = 100.0;

                NSAlert Alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    InformativeText = "MBox file conversion is not complete due to some error. Please check destination folder " + strDestFilePath,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Aborted"
                };
                Alert.AddButton("Ok");
                Alert.AddButton("Cancel");
                nint result = Alert.RunModal();

                // Alert for demo edition
                if (strProductType == "1")
                {
                    NSAlert AlertDemo = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "This will convert first 25 mails in trial edition. Purchase licensed edition for converting all data.",
                        Icon = NSImage.ImageNamed(NSImageName.StatusAvailable),
                        MessageText = "Trial version"
                    };
                    AlertDemo.RunModal();
                }

                // As above, 1000 means the first button, "Ok", was pressed.
                if (result == 1000)
                {
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/SyriRa/MBOXMigrator/SavingLog.txt");
                }

                if (iExportType != 9)
                {
                    Process.Start(strDestFilePath);
                    // Unlike the normal path, this one also passes strDestFilePathTab3 to the
                    // "open" command, so a second folder is opened next to the destination.
                    Process.Start("open", strDestFilePathTab3);
                }
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in OnExportCompleteInCaseOfError func");
            }
        }
        #endregion

        #region Get Export Type String
        /// <summary>
        /// Turns a format code into its label, the reverse of GetSelectedExportType; for example 3
        /// gives "MSG". Any code outside 0 to 9 returns the initial single space.
        /// </summary>
        public string GetExportTypeString(int ExportType)
        {
            string toStr = " ";
            try
            {
                switch (ExportType)
                {
                    case 0:
                        toStr = "PST";
                        break;
                    case 1:
                        toStr = "EML";
                        break;
                    case 2:
                        toStr = "EMLX";
                        break;
                    case 3:
                        toStr = "MSG";
                        break;
                    case 4:
                        toStr = "HTML";
                        break;
                    case 5:
                        toStr = "MHT";
                        break;
                    case 6:
                        toStr = "CSV";
                        break;
                    case 7:
                        toStr = "PDF";
                        break;
                    case 8:
                        toStr = "Thunderbird";
                        break;
                    case 9:
                        toStr = "IMAP";
                        break;
                }
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in GetExportTypeString func");
            }
            return toStr;
        }

        /// <summary>
        /// Sets iExportType from the title of the selected popup item, using the same codes that
        /// GetExportTypeString reads; for example "CSV" sets 6. A title not in the list leaves
        /// iExportType unchanged. There is no try block here, so any exception goes to the caller.
        /// </summary>
        public void GetSelectedExportType()
        {
            string strLabel = PopupExportType.SelectedItem.Title;
            switch (strLabel)
            {
                case "PST":
                    iExportType = 0;
                    break;
                case "EML":
                    iExportType = 1;
                    break;
                case "EMLX":
                    iExportType = 2;
                    break;
                case "MSG":
                    iExportType = 3;
                    break;
                case "HTML":
                    iExportType = 4;
                    break;
                case "MHT":
                    iExportType = 5;
                    break;
                case "CSV":
                    iExportType = 6;
                    break;
                case "PDF":
                    iExportType = 7;
                    break;
                case "Thunderbird":
                    iExportType = 8;
                    break;
                case "IMAP":
                    iExportType = 9;
                    break;
            }
        }
        #endregion

        #region Show/Hide Busy Cursor

        /// <summary>
        /// The indicator is unhidden before its animation starts, and in Tab1HideBusyCursor it is
        /// stopped before being hidden, so it is never animating while hidden.
        /// </summary>
        public void Tab1ShowBusyCursor()
        {
            try
            {
                this.Tab1BusyCursor.Hidden = false;
                this.Tab1BusyCursor.StartAnimation(this);
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in Tab1ShowBusyCursor func");
            }
        }

        public void Tab1HideBusyCursor()
        {
            try
            {
                this.Tab1BusyCursor.StopAnimation(this);
                this.Tab1BusyCursor.Hidden = true;

            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in Tab1HideBusyCursor func");
            }
        }

        /// <summary>
        /// Same show and hide pattern as the Tab1 busy cursor, applied to FirstProgressBar.
        /// </summary>
        public void ShowFirstProgressBar()
        {
            try
            {
                this.FirstProgressBar.Hidden = false;
                this.FirstProgressBar.StartAnimation(this);
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in ShowFirstProgressBar func");
            }
        }

        public void HideFirstProgressBar()
        {
            try
            {
                this.FirstProgressBar.StopAnimation(this);
                this.FirstProgressBar.Hidden = true;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in HideFirstProgressBar func");
            }
        }

        #endregion Show/Hide Busy Cursor

        #region Thread Initialization
        /// <summary>
        /// Must run before a new export so that the file index, the per-file lists and the mail
        /// counters from an earlier run do not carry over.
        /// </summary>
        public void ThreadInitialization()
        {
            try
            {
                iFileCount = 0;
                iFileCountForDisplay = 0;
                TotMailCountList.Clear();
                TotExportedCountList.Clear();
                ExportedStatusList.Clear();
                iTotalMailCount = 0;
                iExportedMailCount = 0;
                // Cleared so that a choice made in the IMAP append alert during one run does not
                // carry into the next run.
                IMAPAppendAlertReturnFlag = 0;
                SkipFile = false;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in ThreadInitialization func");
            }
        }
        #endregion

        /// <summary>
        /// Opens the file at inputListFin[iFileCount], reads its message count into iTotalMailCount
        /// and TotMailCountList, then updates the progress step. It depends on iFileCount being set
        /// to the file now being processed.
        /// </summary>
        public void GetTotalMailsCount()
        {
            int iCount = iFileCount;
            MboxStorageReader mboxstoragereader = null;
            FileStream filestream = null;
            int TotalItemCount = 0;

            try
            {
                // If opening the file or building the reader fails, the catch below closes any
                // stream that was opened, sets the count to 0 and returns before the progress
                // values are touched.
                filestream = new FileStream(inputListFin[iCount], System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The reader is built on the open stream; the stream is closed separately below
                // after the reader is disposed.
                mboxstoragereader = new MboxrdStorageReader(filestream, false);
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in GetTotalMailsCount1 func");
                if (filestream != null)
                    filestream.Close();
                iTotalMailCount = 0;
                return;
            }

            try
            {
                TotalItemCount = mboxstoragereader.GetTotalItemsCount();
                // The indexed store needs a slot already present at iCount. If it throws, the
                // catch still copies TotalItemCount, which has already been read, into
                // iTotalMailCount.
                TotMailCountList[iCount] = TotalItemCount;
                iTotalMailCount = TotalItemCount;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in VC.GetTotalMailsCount2");
                iTotalMailCount = TotalItemCount;
            }
            mboxstoragereader.Dispose();
            filestream.Close();

            if (iTotalMailCount > 0)
            {
                // The per-mail step spreads ProgressValue across the messages; for example,
                // ProgressValue 100 with 50 messages gives a step of 2. The zero check keeps an
                // empty file from causing a division by zero.
                IntermediateProgressValue = ProgressValue / iTotalMailCount;
            }
            else
            {
                IntermediateProgressValue = 0;
            }
            // Adds the progress for messages already counted as exported; right after
            // ThreadInitialization iExportedMailCount is 0, so nothing is added. With a step of 2
            // and 10 exported mails, IntermediateProgress grows by 20.
            IntermediateProgress = IntermediateProgress + (IntermediateProgressValue * iExportedMailCount);
        }
    }
}
