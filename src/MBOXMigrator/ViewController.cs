/*
 * Holds the settings and counters of a mail export as public fields, and turns them into what the
 * user sees: the Tab4 progress bar, per-file status lines, warning alerts, and the state of the
 * Stop, Back and X buttons. The status text reads inputListFin, TotExportedCountList,
 * TotMailCountList and ExportedStatusList at the same index, so these lists run in parallel with
 * one entry per input file. It also builds output names: subjects with unsafe characters replaced,
 * file paths made unique with a numeric suffix, and quoted CSV rows whose attachments are saved
 * beside them. Finally, it finds a Thunderbird Local Folders directory and creates nested IMAP
 * folders one level at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        public int iExportType = 0;
        public int iFileCount = 0;
        /// <summary>
        /// One-based number of the file being shown. UpdateExportStatus reads the entry at this
        /// value minus one, so while it is still 0 that read fails and is only logged.
        /// </summary>
        public int iFileCountForDisplay = 0;
        public int iTotalMailCount = 0;
        public int iExportedMailCount = 0;
        /// <summary>
        /// Progress made inside the current file. Each UpdateIntermediateProgressBar call adds
        /// IntermediateProgressValue to it.
        /// </summary>
        public double IntermediateProgress = 0;
        public double IntermediateProgressValue = 0;
        /// <summary>
        /// Share of the progress bar given to one whole file.
        /// </summary>
        public double ProgressValue = 0;
        /// <summary>
        /// The Stop button only raises this flag and halts nothing by itself. BackButtonClick
        /// lowers it again.
        /// </summary>
        public bool StopFlag = false;
        public bool SkipFile = false;
        // "1" is the trial edition: this project holds no licence code that sets another value.
        public readonly string strProductType = "1";
        public string strExpString = "";
        public string strDestFilePath = "";
        public string strDestFilePathTab3 = "";
        public string strDestFilePathForDisplay = "";
        public bool bSelectedCheckBox1Val = false;
        public bool bSelectedCheckBox2Val = false;
        public long lPSTFileSplitSize = 0;
        public List<string> inputListFin = new List<string>();
        public List<string> inputListTab2 = new List<string>();
        public List<string> RootFolder = new List<string>();
        /// <summary>
        /// TotMailCountList and TotExportedCountList are indexed like inputListFin and
        /// ExportedStatusList; see GetExportStatusString.
        /// </summary>
        public List<int> TotMailCountList = new List<int>();
        public List<int> TotExportedCountList = new List<int>();
        public List<string> ExportedStatusList = new List<string>();
        public string IMAPHost = "";
        public string IMAPPort = "993";
        public string IMAPEmail = "";
        public string IMAPPass = "";
        public string IMAPDestPath = "";
        public Aspose.Email.Clients.Imap.ImapClient imapClient = null;
        /// <summary>
        /// Set by IMAPAppendAlert: 1 means skip the message, 0 means retry it.
        /// </summary>
        public int IMAPAppendAlertReturnFlag = 0;

        /// <summary>
        /// The busy cursor, the first progress bar and the X button start hidden. ShowXButton
        /// reveals X later.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Tab1BusyCursor.Hidden = true;
            FirstProgressBar.Hidden = true;
            XButton.Hidden = true;
        }

        #region Buttons
        /// <summary>
        /// Resets only the stop flag, the bar, the Stop title and the X button. Counters and lists
        /// keep their values.
        /// </summary>
        public void BackButtonClick(NSObject sender)
        {
            try
            {
                StopFlag = false;
                Tab4ProgressBar.DoubleValue = 0;
                StopButton.Title = "Stop";
                XButton.Hidden = true;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in BackButtonClick func");
            }
        }

        public void StopButtonClick(NSObject sender)
        {
            StopFlag = true;
        }

        public void ShowXButton()
        {
            XButton.Hidden = false;
        }

        public void EnableTab4BackButton()
        {
            BackButton.Enabled = true;
        }
        #endregion

        #region Export Status
        /// <summary>
        /// For example, entry 0 with "a.mbox", 3 exported, 10 total and status "Exported" gives
        /// "a.mbox : 3/10 Exported". An index past any of the four lists throws, and each caller
        /// catches and logs that.
        /// </summary>
        string GetExportStatusString(int iIndex)
        {
            return inputListFin[iIndex] + " : " + TotExportedCountList[iIndex].ToString() + "/" + TotMailCountList[iIndex].ToString() + " " + ExportedStatusList[iIndex];
        }

        public void UpdateExportStatus()
        {
            try
            {
                Tab4StatusText.StringValue = GetExportStatusString(iFileCountForDisplay - 1);
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in UpdateExportStatus func");
            }
        }

        public void UpdateExportStatusOnComplete()
        {
            try
            {
                string strStatus = "";
                // The loop length comes from ExportedStatusList. If any other list is shorter, the
                // exception skips the assignment below, so the text does not change at all.
                for (int i = 0; i < ExportedStatusList.Count; i++)
                {
                    strStatus += GetExportStatusString(i) + "\n";
                }
                Tab4StatusText.StringValue = strStatus + "Destination : " + strDestFilePathForDisplay;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in UpdateExportStatusOnComplete func");
            }
        }

        /// <summary>
        /// The bar is whole files done plus progress inside the current file. For example,
        /// iFileCount 2, ProgressValue 25 and IntermediateProgress 5 give 2 × 25 + 5 = 55.
        /// </summary>
        public void UpdateIntermediateProgressBar()
        {
            IntermediateProgress = IntermediateProgress + IntermediateProgressValue;
            Tab4ProgressBar.DoubleValue = (iFileCount * ProgressValue) + IntermediateProgress;
        }

        public void UpdateProgressBar()
        {
            // Counts only whole files, using iFileCountForDisplay rather than iFileCount. Any
            // intermediate progress is dropped from the bar, although IntermediateProgress itself
            // is not cleared.
            Tab4ProgressBar.DoubleValue = iFileCountForDisplay * ProgressValue;
        }
        #endregion

        #region Alerts
        /// <summary>
        /// RunModal blocks until the alert is dismissed. A failure to show the alert is logged, not
        /// rethrown.
        /// </summary>
        void ShowAlert(string strMessage, string strInformative)
        {
            try
            {
                NSAlert Alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = strInformative,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strMessage
                };
                Alert.RunModal();
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in ShowAlert func");
            }
        }

        /// <summary>
        /// Shows whatever strExpString holds, so it must be set before this is called.
        /// </summary>
        public void OnExceptionRaisedInThread()
        {
            ShowAlert("Error", strExpString);
        }

        public void IMAPLoginAlert()
        {
            ShowAlert("Login Failed", "Invalid Credentials. Please check the email address and the password of the IMAP account.");
        }

        public void IMAPTimeOutAlert()
        {
            ShowAlert("Connection Timed Out", "The IMAP server did not answer in time. Please check the host, the port and the network.");
        }

        public void IMAPAlert()
        {
            ShowAlert("IMAP Error", "Could not connect to the IMAP server. Please check the host and the port.");
        }

        public void MboxErrorAlert()
        {
            ShowAlert("MBOX Error", "Could not create the mbox file in " + strDestFilePath);
        }

        // Its first button skips the message (IMAPAppendAlertReturnFlag 1), the second retries it (0).
        public void IMAPAppendAlert()
        {
            try
            {
                NSAlert Alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = "A message could not be uploaded to the IMAP server. Skip it or try again?",
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Upload Failed"
                };
                Alert.AddButton("Skip");
                Alert.AddButton("Retry");
                // AppKit returns 1000 for the first button added, which is Skip. Any other answer
                // counts as Retry.
                IMAPAppendAlertReturnFlag = Alert.RunModal() == 1000 ? 1 : 0;
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in IMAPAppendAlert func");
                // An alert that cannot be shown counts as Skip.
                IMAPAppendAlertReturnFlag = 1;
            }
        }
        #endregion

        #region Saving Names
        /// <summary>
        /// Each listed character, including tab and newline, becomes '_'. For example, "Re: a/b"
        /// gives "Re_ a_b". An empty name stays empty.
        /// </summary>
        static string GetValidFileName(string strName)
        {
            foreach (char c in ":*?><|\"\\/\t\n")
            {
                strName = strName.Replace(c, '_');
            }
            return strName;
        }

        // The path itself when no file stands there, else with "_1", "_2"... before its extension.
        static string GetUniqueFilePath(string strPath)
        {
            // The base is taken once from the original path, so suffixes do not stack: "a.pdf" is
            // followed by "a_1.pdf", then "a_2.pdf".
            string strName = Path.Combine(Path.GetDirectoryName(strPath), Path.GetFileNameWithoutExtension(strPath));
            int count = 1;
            while (File.Exists(strPath))
            {
                strPath = strName + "_" + count.ToString() + Path.GetExtension(strPath);
                count++;
            }
            return strPath;
        }

        /// <summary>
        /// An empty subject falls back to the index, so index 7 gives "7". The result has no
        /// extension.
        /// </summary>
        public string GetSavingName(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage msg, int index)
        {
            if (msg.Subject.Length == 0)
            {
                return index.ToString();
            }
            return GetValidFileName(msg.Subject);
        }

        // One CSV row: Date, Subject, Body, From, To, CC, Attachments, Attachments Path; the attachments are saved in strAttachmentsPath.
        public string GetCSVStringFromEmail(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage msg, string strAttachmentsPath)
        {
            string strAttachments = "";
            foreach (Aspose.Email.Mapi.MapiAttachment att in mapiMessage.Attachments)
            {
                // The first non-null of the three names is used. An attachment with none of them
                // is neither listed nor saved.
                string attachmentName = att.LongFileName ?? att.DisplayName ?? att.FileName ?? "";
                if (attachmentName.Length > 0)
                {
                    // Names are joined with a trailing ';', for example "a.pdf;b.png;".
                    strAttachments += attachmentName + ";";
                    try
                    {
                        // A unique path keeps two attachments with the same name as "a.pdf" and
                        // "a_1.pdf". If saving fails, the name has already been listed.
                        att.Save(GetUniqueFilePath(strAttachmentsPath + "/" + GetValidFileName(attachmentName)));
                    }
                    catch (Exception ex)
                    {
                        string strErrorLog = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + strErrorLog + " in GetCSVStringFromEmail func");
                    }
                }
            }
            string[] fields = { mapiMessage.DeliveryTime.ToString(), msg.Subject, msg.Body, msg.From.ToString(), msg.To.ToString(), msg.CC.ToString(), strAttachments, strAttachments.Length > 0 ? strAttachmentsPath : "" };
            for (int i = 0; i < fields.Length; i++)
            {
                // Every field is quoted and inner quotes are doubled, so commas and line breaks in
                // the body stay in one field. For example, He said "hi" becomes "He said ""hi""".
                fields[i] = "\"" + fields[i].Replace("\"", "\"\"") + "\"";
            }
            // No line ending is added after the row.
            return string.Join(",", fields);
        }
        #endregion

        #region Thunderbird and IMAP Folders
        // The Local Folders of the Thunderbird profile (macOS layout), else "Not Found".
        public string FindThunderbirdPath()
        {
            // "Not Found" is returned when the Profiles folder is missing, no profile has Local
            // Folders, or an exception occurs.
            string strPath = "Not Found";
            try
            {
                string strProfiles = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Library/Thunderbird/Profiles";
                if (Directory.Exists(strProfiles))
                {
                    string[] profiles = Directory.GetDirectories(strProfiles);
                    // Sorting ordinally makes the choice repeatable: the first profile in name
                    // order that has Local Folders wins.
                    Array.Sort(profiles, StringComparer.Ordinal);
                    foreach (string strProfile in profiles)
                    {
                        if (Directory.Exists(strProfile + "/Mail/Local Folders"))
                        {
                            strPath = strProfile + "/Mail/Local Folders";
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in FindThunderbirdPath func");
            }
            return strPath;
        }

        public string[] getSubDirInfo(string path)
        {
            // Empty pieces are dropped, so "/Inbox//Sub/" gives ["Inbox", "Sub"].
            return path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Creates each level of path that is not yet on the server.
        public void CreateIMAPFolder(string path, Aspose.Email.Clients.Imap.ImapClient client)
        {
            try
            {
                string strFolder = "";
                foreach (string strName in getSubDirInfo(path))
                {
                    // The path grows one level each pass. "A/B/C" checks "A", then "A/B", then
                    // "A/B/C", so each parent exists before its child is created.
                    strFolder = strFolder.Length == 0 ? strName : strFolder + "/" + strName;
                    if (!client.ExistFolder(strFolder))
                    {
                        client.CreateFolder(strFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure at any level stops the remaining levels and is only logged, so the
                // caller is not told.
                string strErrorLog = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + strErrorLog + " in CreateIMAPFolder func");
            }
        }
        #endregion
    }
}
