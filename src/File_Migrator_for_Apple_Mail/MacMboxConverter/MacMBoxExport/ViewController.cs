/*
 * Runs one export job for every MBOX file in inputListFin, choosing by iExportType among ten
 * targets: PST stores, EML, EMLX, MSG, HTML, MHT, CSV, PDF, a tree of mbox files with .sbd
 * folders, or an IMAP server. Each file takes the same path: it is skipped if empty, gets a target
 * folder derived from inputListTab2 and RootFolder, is opened with an MboxrdStorageReader, and has
 * GetTotalMailsCount started on a separate thread. Its messages are then read and written one by
 * one until the reader yields null, StopFlag is set or the per-file cap applies. Progress is
 * shared through fields: iFileCount indexes TotMailCountList, TotExportedCountList and
 * ExportedStatusList, iExportedMailCount and iTotalMailCount count the current file, and UI
 * updates are queued with BeginInvokeOnMainThread. Failures are logged with a step tag, and most
 * of them skip only the current message or file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Foundation;
using AppKit;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Runs the complete export for the current settings in one call and returns when the files
        /// have been handled, a fatal setup step fails, or an exception reaches the outermost
        /// catch. Every UI change is queued with BeginInvokeOnMainThread rather than made directly,
        /// so the method can run off the main thread while AppKit work stays on it. It reads
        /// settings fields such as iExportType, inputListFin, inputListTab2, RootFolder,
        /// strDestFilePath and the check-box flags, and writes progress fields that the queued
        /// callbacks read.
        /// </summary>
        public void ThreadRunFunc()
        {
            #region write log

            // The start banner has its own try so that a logging failure is recorded through
            // WriteErrorLog and the export still starts.
            try
            {
                Log.WriteLog("\n\n");
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
                Log.WriteLog("----------------------------------------------");
                Log.WriteLog("\n");
            }
            catch (Exception ex)
            {
                string err = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + err + " in VC.Thread01");
            }

            #endregion

            // This try spans every export branch; an exception not caught inside a branch lands in
            // the final catch, which still queues HideFirstProgressBar,
            // UpdateExportStatusOnComplete and OnExportComplete.
            try
            {
                // GetExportTypeString only supplies the label for the log; the branches below are
                // selected by comparing iExportType itself with the values 0 to 9.
                string strExportTypeTemp = GetExportTypeString(iExportType);

                Log.WriteLog("Saving Type : " + strExportTypeTemp);
                Log.WriteLog("\n");
                // ThreadInitialization is called once, after the export type is logged and before
                // any branch reads the input lists or the counters.
                ThreadInitialization();

                // outPST is declared outside the branches so the PST branch can keep one store
                // open across files and the CSV branch can test it at its end; only the
                // iExportType == 0 branch ever assigns it.
                Aspose.Email.Storage.Pst.PersonalStorage outPST = null;
                // Branch 0 writes messages into Unicode PST stores. With bSelectedCheckBox1Val
                // false, every file goes into one store whose folder tree mirrors each file's
                // path; with it true, each MBOX file gets its own store. bSelectedCheckBox2Val
                // also rolls over to a new store once the current one grows past
                // lPSTFileSplitSize.
                if (iExportType == 0)
                {
                    #region Save as PST

                    // destPath and fileNo live outside the file loop because the split check reads
                    // the size of destPath before each message and the final log line reports the
                    // last store path.
                    string destPath = "";
                    int fileNo = 1;
                    // folder is the PST folder that the next message is added to; each file resets
                    // it, either to a new subfolder in per-file mode or to the leaf of the rebuilt
                    // path in single-store mode.
                    Aspose.Email.Storage.Pst.FolderInfo folder = null;
                    // Single-store mode: the store is created once before the file loop and every
                    // file's messages are added to it.
                    if (bSelectedCheckBox1Val == false)
                    {
                        #region create PST file

                        try
                        {
                            // Picks the first free name in the destination: MBOXConverterPST.pst,
                            // then MBOXConverterPST_1.pst, _2 and so on. If the plain name and _1
                            // both exist, the loop tries _1, then _2, and stops on _2 because that
                            // one is free.
                            destPath = strDestFilePath + "/" + "MBOXConverterPST" + ".pst";
                            while (System.IO.File.Exists(destPath))
                            {
                                destPath = strDestFilePath + "/" + "MBOXConverterPST" + "_" + fileNo.ToString() + ".pst";
                                fileNo++;
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread02");
                            strExpString = "ErrorCode001: Error in creating single pst file. " + err;
                            // A failure here ends the whole method. strExpString is set first so
                            // the error callbacks, queued in this order, have the message text,
                            // and then the method returns before any file is read.
                            BeginInvokeOnMainThread(() => OnExceptionRaisedInThread());
                            BeginInvokeOnMainThread(() => OnExportCompleteInCaseOfError());
                            return;
                        }

                        try
                        {
                            // Creates the store in Unicode PST format and sets its top-level
                            // display name to the current time, formatted with the entry at index
                            // 15 of DateTime.GetDateTimeFormats(); that list depends on the
                            // current culture, so the exact text varies by system.
                            outPST = Aspose.Email.Storage.Pst.PersonalStorage.Create(destPath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);

                            DateTime dt = DateTime.Now;
                            string strTime = dt.GetDateTimeFormats()[15];
                            outPST.Store.ChangeDisplayName(strTime);
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread03");
                            // As with the naming step, a failed store creation is fatal for the
                            // whole run: the error text goes into strExpString and both error
                            // callbacks are queued before returning.
                            strExpString = "ErrorCode002: Error in creating single pst file. " + err;

                            BeginInvokeOnMainThread(() => OnExceptionRaisedInThread());
                            BeginInvokeOnMainThread(() => OnExportCompleteInCaseOfError());
                            return;
                        }


                        #endregion

                    }

                    // folder is cleared before the loop, so a file whose folder setup fails cannot
                    // reuse a folder left from an earlier path through this code.
                    folder = null;
                    // Files are processed in inputListFin order, and iFileCount tracks the
                    // position in that order because it is also the index into inputListTab2,
                    // RootFolder and the three status lists.
                    foreach (string mboxFile in inputListFin)
                    {
                        // StopFlag is checked at the top of each file; inside a file it is checked
                        // again right after each message is added, so a stop request finishes at
                        // most the message in progress.
                        if(StopFlag == true)
                        {
                            break;
                        }
                        // IntermediateProgress is cleared per file so the per-message progress of
                        // the previous file does not carry over.
                        IntermediateProgress = 0;
                        // FileInfo reports the length and name without opening the file; Extension
                        // includes its leading dot, for example ".mbox", and is empty for a name
                        // with no dot.
                        System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                        string strFileName = fInfo.Name;
                        string strExtension = fInfo.Extension;
                        string SavingFileName = "";

                        // Zero-length files get placeholder entries (0, 0, "Skipped") at index
                        // iFileCount in all three status lists, so the lists stay aligned with the
                        // file order; both counters then advance without the file being opened.
                        if (fInfo.Length <= 0)
                        {
                            TotMailCountList.Insert(iFileCount, 0);
                            TotExportedCountList.Insert(iFileCount, 0);
                            ExportedStatusList.Insert(iFileCount, "Skipped");
                            iFileCount++;
                            iFileCountForDisplay++;
                            continue;
                        }

                        #region file name

                        try
                        {
                            // Removes as many trailing characters as Extension has: Inbox.mbox
                            // minus ".mbox" gives Inbox, and a file named mbox has an empty
                            // Extension so it stays mbox. SavingFileName becomes the base name of
                            // per-file stores.
                            SavingFileName = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread04");
                            continue;
                        }

                        #endregion

                        #region Select Folder

                        // label and RootFolderTemp describe where this file sits relative to its
                        // input; both are used again inside the message loop when a split rebuilds
                        // the store path.
                        string label = "";
                        string RootFolderTemp = "";

                        try
                        {
                            // The inputListTab2 entry at this file's index is read and only its
                            // first character is kept. An empty entry makes Substring throw, and
                            // the catch below skips the file.
                            label = inputListTab2[iFileCount];
                            label = label.Substring(0, 1);
                            // For entries starting with D, RootFolder at the same index is looked
                            // up inside the file path so the folder structure below that root can
                            // be reproduced.
                            if (label == "D")
                            {
                                RootFolderTemp = RootFolder[iFileCount];
                                int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                if (RootIndex != -1)
                                {
                                    // Remove drops the root plus the one separator after it,
                                    // leaving the path relative to the root; the file name after
                                    // the last '/' is then cut off. Example: root /Users/a/Mail
                                    // and file /Users/a/Mail/Work/Inbox.mbox give Work/Inbox.mbox,
                                    // then Work. A file directly in the root gives an empty
                                    // string. If the root is not found, RootFolderTemp keeps the
                                    // root string itself.
                                    RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                    RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                    }
                                    else
                                    {
                                        RootFolderTemp = "";
                                    }

                                }
                            }
                            else
                            {
                                // For any other label, RootFolderTemp becomes the name of the
                                // folder that directly contains the file: /Users/a/Mail/Inbox.mbox
                                // is cut at its last '/' to /Users/a/Mail, and its last segment
                                // Mail is kept. A path with at most one '/' leaves RootFolderTemp
                                // empty.
                                int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                if (RootIndex != -1)
                                {
                                    string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                    RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                        RootFolderTemp = ParentFolder;
                                    }


                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread05");
                            continue;
                        }

                        #endregion

                        // Per-file mode: every MBOX file gets its own store, which is created here
                        // before any of its messages is read.
                        if (bSelectedCheckBox1Val == true)
                        {
                            #region destination file path

                            try
                            {
                                // For D entries, the store goes under strDestFilePath in the same
                                // relative folder the file had under its root, so Work/Inbox.mbox
                                // becomes <dest>/Work/Inbox.pst. An empty relative folder puts the
                                // store directly in strDestFilePath.
                                if (label == "D")
                                {
                                    if (RootFolderTemp.Length == 0)
                                    {
                                        destPath = strDestFilePath;
                                    }
                                    else
                                    {
                                        destPath = strDestFilePath + "/" + RootFolderTemp;
                                    }
                                    // Directory.CreateDirectory creates every missing level of the
                                    // path and does nothing if the folder already exists, so
                                    // repeated files from the same folder are handled.
                                    System.IO.Directory.CreateDirectory(destPath);

                                    // Adds a numeric suffix until the name is free: if Inbox.pst
                                    // exists the next try is Inbox_1.pst, then Inbox_2.pst, so a
                                    // second file with the same base name never opens an existing
                                    // store.
                                    destPath = destPath + "/" + SavingFileName + ".pst";
                                    fileNo = 1;
                                    while (System.IO.File.Exists(destPath))
                                    {
                                        destPath = strDestFilePath + "/" + RootFolderTemp + "/" + SavingFileName + "_" + fileNo.ToString() + ".pst";
                                        fileNo++;
                                    }

                                }
                                else
                                {
                                    // For non-D entries every store lands flat in strDestFilePath;
                                    // files with the same base name from different folders are
                                    // kept apart only by the _1, _2 suffixes.
                                    destPath = strDestFilePath + "/" + SavingFileName + ".pst";
                                    fileNo = 1;
                                    while (System.IO.File.Exists(destPath))
                                    {
                                        destPath = strDestFilePath + "/" + SavingFileName + "_" + fileNo.ToString() + ".pst";
                                        fileNo++;
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread06");
                                continue;
                            }

                            #endregion

                            #region create pst file

                            try
                            {
                                // Only one per-file store is open at a time: the previous file's
                                // store is disposed before this one is created, and the last one
                                // is disposed after the loop.
                                if (outPST != null)
                                {
                                    outPST.Dispose();
                                }
                                // Same creation and naming of the display name as in single-store
                                // mode, but at the per-file path chosen above.
                                outPST = Aspose.Email.Storage.Pst.PersonalStorage.Create(destPath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);

                                DateTime dt = DateTime.Now;
                                string strTime = dt.GetDateTimeFormats()[15];
                                outPST.Store.ChangeDisplayName(strTime);


                                // Every message of this file goes into one top-level folder named
                                // after the full file name, extension included, for example
                                // Inbox.mbox.
                                folder = outPST.RootFolder.AddSubFolder(strFileName);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread07");
                                // strExpString is set but, unlike the single-store creation
                                // failures, the run goes on with the next file.
                                strExpString = "ErrorCode003: Error in creating pst file. " + err;
                                continue;

                            }

                            #endregion

                        }

                        // Single-store mode: the file's full path is turned into a chain of nested
                        // PST folders under the store's root, so files from different directories
                        // stay apart inside one store.
                        if (bSelectedCheckBox1Val == false)
                        {
                            #region Folder Creation for single pst file

                            try
                            {
                                int index = 0;
                                folder = outPST.RootFolder;
                                string s = mboxFile;
                                // Drops the leading '/' so the first segment is a real folder
                                // name. Example: /Users/a/Mail/Work/Inbox.mbox becomes
                                // Users/a/Mail/Work/Inbox.mbox.
                                s = s.Remove(0, 1);
                                if (strFileName != "mbox")
                                {
                                    // Unless the file is literally named mbox, the last five
                                    // characters are removed, which takes off an extension such as
                                    // .mbox; the example becomes Users/a/Mail/Work/Inbox.
                                    s = s.Remove(s.Length - 5, 5);
                                }

                                // Each pass takes the text before the next '/' as one folder
                                // level, steps into it and removes it with its separator; the last
                                // segment becomes the leaf. The example yields Users → a → Mail →
                                // Work → Inbox, and folder ends at Inbox.
                                while (index != -1)
                                {

                                    index = s.IndexOf('/');
                                    if (index != -1)
                                    {
                                        string folderName = s.Substring(0, index);
                                        // An existing subfolder with the same name is reused, so
                                        // two files from the same directory share every folder
                                        // level above their own leaf.
                                        Aspose.Email.Storage.Pst.FolderInfo FolderTemp = folder.GetSubFolder(folderName, true);
                                        if (FolderTemp == null)
                                        {
                                            folder = folder.AddSubFolder(folderName);
                                        }
                                        else
                                        {
                                            folder = FolderTemp;
                                        }

                                        s = s.Remove(0, index + 1);

                                    }
                                    else
                                    {
                                        // The remaining text has no '/', so it is the leaf folder
                                        // that this file's messages go into; break ends the walk.
                                        Aspose.Email.Storage.Pst.FolderInfo FolderTemp = folder.GetSubFolder(s, true);
                                        if (FolderTemp == null)
                                        {
                                            folder = folder.AddSubFolder(s);
                                        }
                                        else
                                        {
                                            folder = FolderTemp;
                                        }

                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread08");
                                continue;
                            }

                            #endregion

                        }

                        // The stream, reader and message are declared outside the try so the catch
                        // blocks and the end label can release whatever was opened.
                        System.IO.FileStream fileStream = null;
                        Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                        Aspose.Email.MailMessage msg = null;
                        try
                        {
                            // The MBOX file is opened read-only; the stream is closed explicitly
                            // at the end label rather than by a using block.
                            fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                            // Both per-file counters are cleared before the counting thread
                            // starts, so the export for this file begins from zero.
                            iExportedMailCount = 0;
                            iTotalMailCount = 0;

                            // The total inserted here is whatever iTotalMailCount holds at this
                            // moment, starting from the 0 just assigned, because the counting
                            // thread has only just been started.
                            TotMailCountList.Insert(iFileCount, iTotalMailCount);

                            System.Threading.Thread GetTotalMailCountThread;
                            // GetTotalMailsCount runs on its own thread and is never joined, so it
                            // runs alongside the export. Code below that divides by
                            // iTotalMailCount or compares it with iExportedMailCount guards
                            // against it still being 0.
                            GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                            GetTotalMailCountThread.Start();

                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread09");

                            // Releases what was opened, in reverse order, before recording the
                            // file as skipped.
                            if (msg != null)
                                msg.Dispose();
                            if (reader != null)
                                reader.Dispose();
                            if (fileStream != null)
                                fileStream.Close();

                            // A file whose reader cannot be opened is recorded like an empty file,
                            // with 0, 0 and "Skipped" at its index, and both counters advance.
                            TotMailCountList.Insert(iFileCount, 0);
                            TotExportedCountList.Insert(iFileCount, 0);
                            ExportedStatusList.Insert(iFileCount, "Skipped");
                            iFileCount++;
                            iFileCountForDisplay++;
                            continue;
                        }

                        try
                        {
                            // The status row for this file is inserted as InProgress and later
                            // overwritten at the same index with Complete or Aborted; the indexer
                            // assignments at the end label depend on this insert having happened.
                            ExportedStatusList.Insert(iFileCount, "InProgress");
                            TotExportedCountList.Insert(iFileCount, 0);
                            iFileCountForDisplay++;
                            // Per-message progress step: ProgressValue divided by the number of
                            // messages in this file. While the total is still 0, the step is set
                            // to 0 instead of dividing by zero.
                            if (iTotalMailCount <= 0)
                            {
                                IntermediateProgressValue = 0;
                            }
                            else
                            {
                                IntermediateProgressValue = ProgressValue/iTotalMailCount;
                            }

                            // The first message is read before the goto loop is entered; goto
                            // NextStep skips straight to the check that loops back while msg is
                            // not null.
                            msg = reader.ReadNextMessage();
                            msg.BodyEncoding = Encoding.UTF8;
                            goto NextStep;
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            // If the first message cannot be read, the file is dropped: the reader
                            // and stream are released and the next file is taken.
                            Log.WriteErrorLog(" " + err + " in VC.Thread10");

                            if (msg != null)
                                msg.Dispose();
                            if (reader != null)
                                reader.Dispose();
                            fileStream.Close();
                            iFileCount++;
                            continue;
                        }

                    // Top of the per-message goto loop. Each pass writes msg, reads the next
                    // message and falls through to NextStep, which jumps back here while msg is
                    // not null.
                    nextmessage:

                        try
                        {
                            // When strProductType is "1", a file stops after 25 exported messages.
                            // iExportedMailCount is reset for every file, so the cap applies per
                            // file, not per run.
                            if(strProductType == "1")
                            {
                                if (iExportedMailCount >= 25)
                                {
                                    goto end;
                                }
                            }

                            // Split mode: before each message the current store's size on disk is
                            // compared with lPSTFileSplitSize, and a new store is started when it
                            // is larger.
                            if (bSelectedCheckBox2Val == true)
                            {
                                #region Split PST

                                long length = 0;
                                try
                                {
                                    // If destPath cannot be read, its length is taken as 0, which
                                    // never exceeds the limit, so no split happens for this
                                    // message.
                                    length = new System.IO.FileInfo(destPath).Length;
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread11");
                                    length = 0;
                                }
                                // The check runs before the message is added, so a store can end
                                // up larger than lPSTFileSplitSize by up to one message. Example:
                                // limit 100 MB and a store at 99.9 MB; the check passes, the
                                // message is added, and the next check rolls over.
                                if (length > lPSTFileSplitSize)
                                {
                                    if (outPST != null)
                                    {
                                        outPST.Dispose();
                                    }

                                    // In single-store mode the replacement store is named from
                                    // MBOXConverterPST with a numeric suffix and gets the folder
                                    // chain for the current file rebuilt, so the remaining
                                    // messages land in the same relative folder of the new store.
                                    if (bSelectedCheckBox1Val == false)
                                    {
                                        #region create PST file

                                        try
                                        {
                                            fileNo = 1;
                                            destPath = strDestFilePath + "/" + "MBOXConverterPST" + "_" + fileNo.ToString() + ".pst";
                                            while (System.IO.File.Exists(destPath))
                                            {
                                                destPath = strDestFilePath + "/" + "MBOXConverterPST" + "_" + fileNo.ToString() + ".pst";
                                                fileNo++;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // If the replacement store cannot be set up, the
                                            // current message is not written; the next one is read
                                            // and the loop goes on through NextStep.
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread012");

                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            goto NextStep;
                                        }

                                        try
                                        {
                                            outPST = Aspose.Email.Storage.Pst.PersonalStorage.Create(destPath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);

                                            DateTime dt = DateTime.Now;
                                            string strTime = dt.GetDateTimeFormats()[15];
                                            outPST.Store.ChangeDisplayName(strTime);
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread13");

                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            goto NextStep;

                                        }

                                        // Same path-to-folder walk as before the file's first
                                        // message, now run on the new store so its tree matches
                                        // the one being left.
                                        try
                                        {
                                            int index = 0;
                                            folder = outPST.RootFolder;

                                            string s = mboxFile;
                                            s = s.Remove(0, 1);
                                            if (strFileName != "mbox")
                                            {
                                                s = s.Remove(s.Length - 5, 5);
                                            }

                                            while (index != -1)
                                            {

                                                index = s.IndexOf('/');
                                                if (index != -1)
                                                {
                                                    string folderName = s.Substring(0, index);
                                                    Aspose.Email.Storage.Pst.FolderInfo FolderTemp = folder.GetSubFolder(folderName, true);
                                                    if (FolderTemp == null)
                                                    {
                                                        folder = folder.AddSubFolder(folderName);
                                                    }
                                                    else
                                                    {
                                                        folder = FolderTemp;
                                                    }

                                                    s = s.Remove(0, index + 1);

                                                }
                                                else
                                                {
                                                    Aspose.Email.Storage.Pst.FolderInfo FolderTemp = folder.GetSubFolder(s, true);
                                                    if (FolderTemp == null)
                                                    {
                                                        folder = folder.AddSubFolder(s);
                                                    }
                                                    else
                                                    {
                                                        folder = FolderTemp;
                                                    }

                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread14");

                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            goto NextStep;
                                        }

                                        #endregion
                                    }

                                    // In per-file mode the new store follows the same naming rule
                                    // as the file's first store, so splits of Inbox produce
                                    // Inbox_1.pst, Inbox_2.pst and so on beside Inbox.pst.
                                    if (bSelectedCheckBox1Val == true)
                                    {
                                        #region destination file path

                                        try
                                        {
                                            if (label == "D")
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    destPath = strDestFilePath;
                                                }
                                                else
                                                {
                                                    destPath = strDestFilePath + "/" + RootFolderTemp;
                                                }
                                                System.IO.Directory.CreateDirectory(destPath);

                                                destPath = destPath + "/" + SavingFileName + ".pst";
                                                fileNo = 1;
                                                while (System.IO.File.Exists(destPath))
                                                {
                                                    destPath = strDestFilePath + "/" + RootFolderTemp + "/" + SavingFileName + "_" + fileNo.ToString() + ".pst";
                                                    fileNo++;
                                                }

                                            }
                                            else
                                            {
                                                destPath = strDestFilePath + "/" + SavingFileName + ".pst";
                                                fileNo = 1;
                                                while (System.IO.File.Exists(destPath))
                                                {
                                                    destPath = strDestFilePath + "/" + SavingFileName + "_" + fileNo.ToString() + ".pst";
                                                    fileNo++;
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread15");


                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            goto NextStep;
                                        }

                                        #endregion

                                        #region create pst file

                                        try
                                        {
                                            // The previous store was already disposed before the
                                            // size check branched, so this creation replaces it as
                                            // outPST.
                                            outPST = Aspose.Email.Storage.Pst.PersonalStorage.Create(destPath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);

                                            DateTime dt = DateTime.Now;
                                            string strTime = dt.GetDateTimeFormats()[15];
                                            outPST.Store.ChangeDisplayName(strTime);

                                            // The new store gets a fresh top-level folder named
                                            // after the file, and the remaining messages of this
                                            // file go there.
                                            folder = outPST.RootFolder.AddSubFolder(strFileName);
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread16");

                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            goto NextStep;

                                        }

                                        #endregion
                                    }

                                }

                                #endregion
                            }

                            // The counter is raised before the write is attempted, so a message
                            // whose conversion or AddMessage throws below is still included in
                            // iExportedMailCount.
                            iExportedMailCount++;
                            // The indexer writes into the entry inserted for this file as 0 when
                            // its reading began, so the list shows a running count.
                            TotExportedCountList[iFileCount] = iExportedMailCount;

                            #region function

                            try
                            {
                                // Each MIME message is converted to a Unicode MAPI message,
                                // because that is what a PST folder accepts, and is then added to
                                // the current folder.
                                Aspose.Email.Mapi.MapiMessage mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);
                                folder.AddMessage(mapiMessage);

                                // A stop request is honoured right after the message is added; end
                                // releases the reader and marks the file Aborted.
                                if (StopFlag == true)
                                {
                                    goto end;
                                }
                                mapiMessage.Dispose();

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread17");


                                // When a message cannot be converted or added, the next one is
                                // read here and the loop goes on through NextStep, so one bad
                                // message skips only itself.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                                goto NextStep;
                            }

                            #endregion

                            // Reads the next message and retries after read errors. If
                            // ReadNextMessage returns null, setting BodyEncoding throws and the
                            // catch finds msg null, which ends the file. If the read itself
                            // throws, msg still holds the previous message and the read is
                            // retried.
                            bool ErrorFlag = true;
                            while (ErrorFlag == true)
                            {
                                try
                                {
                                    #region read next message

                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;

                                    ErrorFlag = false;
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread17-1");


                                    // Retries stop once the known total has been reached. Example:
                                    // total 10 and 4 exported gives 6 and the read is retried; a
                                    // total still at 0 gives 0 - 4 and the file ends.
                                    if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                    {
                                        msg = null;
                                        break;
                                    }

                                }
                            }


                            #region progress bar

                            try
                            {
                                // The step is recomputed on every message because the counting
                                // thread may have filled in iTotalMailCount since the file
                                // started.
                                if (iTotalMailCount != 0)
                                { 
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                // The three UI updates are queued, not run here, so they may
                                // execute after the counters have already moved on.
                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread18");
                                // A failure while computing or queuing the progress update does
                                // not end the file; NextStep continues as long as a next message
                                // was read.
                                goto NextStep;
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread19");
                            // Any other exception in the message body ends the current file: end
                            // releases the reader and marks the file.
                            goto end;
                        }

                    // Loop-back point: a non-null msg means another message was read, so control
                    // jumps back to nextmessage; otherwise control falls through to end.
                    NextStep:
                        if (msg != null)
                        {
                            goto nextmessage;
                        }

                    // End-of-file cleanup, reached by falling through from NextStep, by the cap,
                    // by StopFlag or by an error. It releases the message, reader and stream,
                    // records the file status and advances iFileCount.
                    end:
                        if (msg != null)
                        {
                            msg.Dispose();
                        }
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                        fileStream.Close();

                        // The InProgress entry inserted for this file is replaced, so each
                        // processed file ends as either Aborted or Complete.
                        if (StopFlag == true)
                        {
                            ExportedStatusList[iFileCount] = "Aborted";
                        }
                        else
                        {
                            ExportedStatusList[iFileCount] = "Complete"; ;
                        }
                        // iFileCount advances only after the status is written, so the status and
                        // the count lists keep the same index for the same file.
                        iFileCount++;

                        BeginInvokeOnMainThread(() => UpdateExportStatus());
                        BeginInvokeOnMainThread(() => UpdateProgressBar());
                        
                        // Per-file log: the converted count is shown as n/total only when the
                        // counting thread has produced a nonzero total.
                        Log.WriteLog("Path : " + mboxFile);
                        if (iTotalMailCount == 0)
                        {
                            Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                        }
                        else
                        {
                            Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                        }
                        // In per-file mode each file's store path is logged with that file; in
                        // single-store mode the one path is logged once after the loop.
                        if (bSelectedCheckBox1Val == true)
                        {
                            Log.WriteLog("Destination Path : " + destPath);
                        }
                        Log.WriteLog("\n");
                    }
                    if (bSelectedCheckBox1Val == false)
                    {
                        Log.WriteLog("Destination Path : " + destPath);
                    }
                    // Disposes the last open store, whether it is the single store or the store of
                    // the last file.
                    if (outPST != null)
                    {
                        outPST.Dispose();
                    }

                    #region Complete


                    // Completion is signalled by queuing three main-thread callbacks in this
                    // order.
                    BeginInvokeOnMainThread(() => HideFirstProgressBar());
                    BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                    BeginInvokeOnMainThread(() => OnExportComplete());



                    #endregion

                    #endregion
                }
                // Branch 1 saves each message as an .eml file, one folder per MBOX file. An
                // exception that reaches this branch's outer catch is only logged, and the
                // completion callbacks at the end of the branch are then not queued.
                if (iExportType == 1)
                {
                    #region Save as EML
                    try
                    {
                        foreach (string mboxFile in inputListFin)
                        {
                            if(StopFlag == true)
                            {
                                break;
                            }
                            // ErrCode is a per-file switch: 0 means the per-file output folder
                            // exists and names are built inside it; 1 means names are built
                            // directly in strDestFilePath.
                            int ErrCode = 0;

                            IntermediateProgress = 0;
                            string strFileName = "";

                            string strExtension = "";



                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                // Empty files are recorded as Skipped with zero counts and the
                                // loop moves on without creating any folder.
                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // From here strExtension holds the file name without its
                                // extension, for example Inbox for Inbox.mbox; it names the
                                // per-file output folder.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread21");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";
                            string RootFolderTemp = "";
                            try
                            {
                                // Same derivation as in the PST branch: a D entry gives the folder
                                // relative to RootFolder, any other label gives the name of the
                                // file's parent folder.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread22");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // Output folder for this file. Example: dest /out, RootFolderTemp
                                // Work and file Inbox.mbox give /out/Work/Inbox; with an empty
                                // RootFolderTemp it is /out/Inbox.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                // A creation failure skips this file before it is opened; no
                                // status entries are added for it.
                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread23");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // The existence check decides ErrCode; a folder that exists after
                                // CreateDirectory sets 0, so names are built inside it.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread24");
                                ErrCode = 1;
                            }

                            
                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // The file is opened read-only, and the counters are reset before
                                // the counting thread starts, as in the PST branch.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                // The counting thread runs alongside the message loop and is not
                                // joined; later divisions by iTotalMailCount check it for zero
                                // first.
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread25");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // The three status entries for this file are inserted only after
                                // its reader opened, so the indexer writes later in this file have
                                // an entry to update.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread26");
                                continue;
                            }





                            #region Click Export Button
                            try
                            {
                                // A first read that throws ends the file here: the reader and
                                // stream are released and iFileCount advances, and no Complete or
                                // Aborted status is written for it.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread27");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            
                            

                            // index is the 1-based position of the message within this file; it is
                            // passed to GetSavingName and raised even for messages that later
                            // fail.
                            int index = 0;
                            // The loop runs while the last read produced a message; the shared
                            // read at the bottom of each pass sets msg to null at the end of the
                            // file.
                            while (msg != null)
                            {
                                try
                                {
                                    // With strProductType "1", at most 25 messages are saved per
                                    // file; break leaves the message loop and the file is then
                                    // marked Complete.
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;


                                    #region Function
                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        // GetSavingName receives both the MAPI and the MIME form
                                        // plus the message index, and returns the base file name
                                        // without extension used below.
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);


                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        // With ErrCode 0 the file goes into the per-file folder,
                                        // /out/Work/Inbox/<name>.eml in the earlier example; with
                                        // ErrCode 1 it goes directly into /out.
                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".eml";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".eml";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".eml";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread28");

                                        Log.WriteErrorLog("Source File: " + mboxFile + "  Message Index: " + iExportedMailCount.ToString());

                                        // On a naming failure the next message is read here and
                                        // continue skips the shared read at the bottom; if this
                                        // read throws, the catch after the message body logs it
                                        // and the shared read runs instead.
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    // Numbered retries until a free name is found: Meeting.eml,
                                    // then Meeting_1.eml, Meeting_2.eml, so messages with the same
                                    // subject-derived name never overwrite each other.
                                    int count = 1;
                                    try
                                    {

                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".eml";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".eml";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".eml";
                                            }
                                            count++;

                                        }

                                        // Full paths longer than 250 characters are cut to their
                                        // first 250 characters and .eml is appended, giving 254
                                        // characters. Collisions on the cut name are numbered from
                                        // _0, unlike the _1 start above.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".eml";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".eml";

                                                count++;
                                            }
                                        }

                                        // Creating and at once deleting an empty file tests that
                                        // the name can be used on this file system. If the file is
                                        // missing afterwards, or any step throws, the message
                                        // falls back to a numbered name such as
                                        // /out/Work/Inbox/5.eml when 4 messages are already saved.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".eml";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread29");
                                        // The numbered fallback is built from iExportedMailCount +
                                        // 1 inside destFullPath, which keeps it short whatever
                                        // GetSavingName returned.
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".eml";
                                    }



                                    try
                                    {
                                        // The MIME message is written with the library's default
                                        // EML options; the MAPI form above is only used to build
                                        // the name.
                                        msg.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultEml);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread30");

                                        // A failed save skips this message: the next one is read
                                        // here, and the counter is not raised, so
                                        // iExportedMailCount counts saved files only.
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }

                                    // Unlike the PST branch, the counter is raised only after a
                                    // successful save.
                                    iExportedMailCount++;
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    // A stop request takes effect after the current message is
                                    // saved; the file is then marked Aborted and the file loop
                                    // checks StopFlag again before the next file.
                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // An exception outside the inner tries, such as a failing read
                                    // inside one of the recovery paths above, is logged and the
                                    // loop moves on to the shared read below.
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread31");
                                }

                                // Shared read with retry, as in the PST branch: a null from
                                // ReadNextMessage surfaces as an exception when BodyEncoding is
                                // set and ends the loop; other read errors are retried while the
                                // known total is not yet reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread32");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }
                                // The per-message step is refreshed on every pass because
                                // iTotalMailCount may have been filled in by the counting thread
                                // since the file started.
                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                // Queues the per-message UI refresh; these calls do not wait for
                                // the main thread.
                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());


                            }

                            #endregion
                            // The reader and stream are released outside any try, so an exception
                            // here would reach the branch's outer catch and end the branch.
                            reader.Dispose();
                            fileStream.Close();

                            // The InProgress entry for this file becomes Aborted or Complete
                            // depending on StopFlag.
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            // These updates are queued before iFileCount advances, but because
                            // they run later on the main thread they may observe the advanced
                            // value.
                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }
                        // All files of this branch share strDestFilePath as their root, so the
                        // destination is logged once after the loop.
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");
                        #region Complete


                        // Completion callbacks are queued only when the loop finishes without an
                        // exception escaping to the branch's catch.
                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and leaves the branch; the closing log line after the
                        // branches still runs.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread33");
                    }
                    #endregion
                }
                // Branch 2 follows the EML branch step for step; the files get the .emlx
                // extension, but their content is written with the same default EML save options.
                if (iExportType == 2)
                {
                    #region Save as EMLX
                    try
                    {
                        foreach (string mboxFile in inputListFin)
                        {
                            if(StopFlag == true)
                            {
                                break;
                            }
                            IntermediateProgress = 0;
                            // ErrCode starts at 0 for every file and is decided again after the
                            // output folder is created.
                            int ErrCode = 0;

                            string strFileName = "";

                            string strExtension = "";
                            

                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // strExtension is reused for the file name without its extension,
                                // which names this file's output folder, for example Inbox.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);


                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread35");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";
                            string RootFolderTemp = "";
                            try
                            {
                                // The first character of the matching inputListTab2 entry picks
                                // between the root-relative folder and the parent-folder name, as
                                // in the other branches.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread36");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // The output folder is <dest>/<RootFolderTemp>/<name> or
                                // <dest>/<name>, created with every missing level.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread37");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // The folder's presence after creation sets ErrCode, which then
                                // decides for every message of this file whether names are built
                                // inside the folder.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread38");
                                ErrCode = 1;
                            }

                            #region Click Export Button

                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the MBOX read-only and starts the message counter on its
                                // own thread; counters are zeroed first so the thread and the loop
                                // start from the same state.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread39");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // The status rows are inserted at iFileCount in the same order as
                                // the other branches, so all three lists grow together.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    // Step per message; a total of 0 at this point gives a step of
                                    // 0 until the counting thread fills it in.
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread40");
                                continue;
                            }

                            try
                            {
                                // Reads the first message; if this throws, the file is released
                                // and dropped without a final status.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread41");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            

                            // index numbers the messages of this file from 1 for GetSavingName.
                            int index = 0;

                            while (msg != null)
                            {
                                try
                                {
                                    // The 25-message cap for strProductType "1" applies per file,
                                    // as in the other branches.
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;


                                    #region function
                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                        // The base name comes from GetSavingName; only the
                                        // extension and the folder are decided here.
                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                // With ErrCode 0 the path is
                                                // <dest>/<RootFolderTemp>/<name>/<base>.emlx,
                                                // mirroring the EML layout.
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".emlx";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".emlx";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".emlx";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread42");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    int count = 1;
                                    try
                                    {

                                        // Collision suffixes _1, _2 and so on are tried until a
                                        // free .emlx name is found.
                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".emlx";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".emlx";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".emlx";
                                            }
                                            count++;

                                        }

                                        // Paths over 250 characters are truncated and numbered
                                        // from _0, as in the EML branch.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".emlx";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".emlx";

                                                count++;
                                            }
                                        }

                                        // The empty probe file proves the name can be created; a
                                        // probe that does not appear, or an exception, switches to
                                        // the numbered name <n>.emlx in destFullPath.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".emlx";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread43");
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".emlx";
                                    }



                                    try
                                    {
                                        // The content is saved with SaveOptions.DefaultEml, the
                                        // same options as the EML branch.
                                        msg.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultEml);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread44");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }

                                    // Counted after the save succeeded; the entry at iFileCount is
                                    // updated so the UI can show the running count.
                                    iExportedMailCount++;
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread45");
                                }

                                // Shared read with retry, ending the loop when no further message
                                // is returned or the known total is reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread46");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }

                                // Recomputes the progress step each pass, guarded against a total
                                // of 0.
                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                            }

                            #endregion
                            // Releases this file's reader and stream before its status is written.
                            reader.Dispose();
                            fileStream.Close();
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }

                        // The destination root is logged once for the whole branch.
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");
                        #region Complete

                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An escaped exception ends the branch after logging; the completion
                        // callbacks of this branch are then not queued.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread47");
                    }
                    #endregion
                }

                // Branch 3 saves each message as an Outlook .msg file; naming and folders follow
                // the EML branch, but the MAPI form of the message is what gets saved.
                if (iExportType == 3)
                {
                    #region Save as MSG
                    try
                    {
                        foreach (string mboxFile in inputListFin)
                        {
                            if(StopFlag == true)
                            {
                                break;
                            }
                            IntermediateProgress = 0;
                            int ErrCode = 0;

                            string strFileName = "";

                            string strExtension = "";


                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // strExtension now holds the base file name, which names the
                                // per-file output folder.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread48");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";

                            string RootFolderTemp = "";

                            try
                            {
                                // Chooses the folder derivation from the first character of the
                                // matching inputListTab2 entry.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread49");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // Builds and creates the per-file folder; a failure skips the file
                                // before it is opened.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread50");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // ErrCode 0 keeps the .msg files inside the per-file folder; 1
                                // puts them directly in strDestFilePath.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread51");
                                ErrCode = 1;
                            }

                            #region Click Export Button


                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the source read-only and starts GetTotalMailsCount
                                // alongside the loop.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread52");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // Status rows are inserted at this file's index before any message
                                // is read.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread53");
                                continue;
                            }

                            try
                            {
                                // Reads the first message; if it cannot be read the file is
                                // dropped.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread54");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            

                            // index counts messages within this file for GetSavingName.
                            int index = 0;

                            while (msg != null)
                            {
                                try
                                {
                                    // Per-file cap of 25 messages when strProductType is "1".
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;


                                    #region function
                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        // The MAPI form is built first because it is both passed
                                        // to GetSavingName and saved as the .msg file.
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        // Picks the per-file folder or the flat destination
                                        // depending on ErrCode.
                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".msg";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".msg";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".msg";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread55");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    int count = 1;
                                    try
                                    {

                                        // Numbered retries until the .msg name is free.
                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".msg";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".msg";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".msg";
                                            }
                                            count++;

                                        }

                                        // Paths over 250 characters are cut to 250 characters and
                                        // .msg is appended; collisions on the cut name are
                                        // numbered from _0.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".msg";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".msg";

                                                count++;
                                            }
                                        }

                                        // Creating and deleting an empty file checks the name is
                                        // usable before the real save; otherwise the numbered
                                        // fallback <n>.msg in destFullPath is used.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".msg";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread56");
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".msg";
                                    }


                                    try
                                    {
                                        var locale = new Aspose.Email.MsgSaveOptions(Aspose.Email.MailMessageSaveType.OutlookMessageFormatUnicode);
                                        locale.PreserveOriginalDates = true;

                                        // The MAPI message is saved with the library's default
                                        // Unicode MSG options; the MsgSaveOptions object created
                                        // just above is not passed to this call.
                                        mapiMessage.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread57");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }

                                    // Counts only messages whose .msg file was saved.
                                    iExportedMailCount++;
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread58");
                                }

                                // Shared read with retry, ending on a null message or when the
                                // known total has been reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread59");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }

                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                            }

                            #endregion
                            // Releases the reader and stream, then marks the file Aborted or
                            // Complete.
                            reader.Dispose();
                            fileStream.Close();
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }

                        // Logs the shared destination root once after all files.
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");
                        #region Complete

                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());


                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An escaped exception is logged and ends the branch without the
                        // completion callbacks.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread60");
                    }
                    #endregion
                }

                // Branch 4 writes one .html page per message in two passes: the library first
                // saves the message as HTML, then the file is read back, prefixed with a header
                // block of date, addresses, subject and attachment names, and rewritten.
                // Attachments are saved as separate files in an Attachments folder.
                if (iExportType == 4)
                {
                    #region Save as HTML
                    try
                    {
                        foreach (string mboxFile in inputListFin)
                        {
                            if(StopFlag == true)
                            {
                                break;
                            }
                            IntermediateProgress = 0;
                            int ErrCode = 0;

                            string strFileName = "";

                            string strExtension = "";
                            

                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // strExtension becomes the file name without its extension and
                                // names the per-file folder.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread62");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";

                            string RootFolderTemp = "";

                            try
                            {
                                // Same D / non-D folder derivation as the other file-based
                                // branches.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread63");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // Builds and creates <dest>/<RootFolderTemp>/<name>, or
                                // <dest>/<name> when there is no relative folder.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread64");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // A per-file folder that exists after creation sets ErrCode 0, so
                                // pages go inside it.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread65");
                                ErrCode = 1;
                            }

                            string destFullPathAttachments = "";
                            try
                            {
                                // Attachments of every message of this file go into one
                                // Attachments subfolder of the per-file folder.
                                destFullPathAttachments = destFullPath + "/Attachments";

                                System.IO.Directory.CreateDirectory(destFullPathAttachments);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread66");
                                // A failure creating the Attachments folder also sets ErrCode to
                                // 1, so this file's HTML pages are then named directly under
                                // strDestFilePath.
                                ErrCode = 1;
                            }

                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the source read-only and starts the counting thread, as in
                                // the other branches.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread67");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // Inserts this file's status rows before reading, so later indexer
                                // writes find them.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread68");
                                continue;
                            }

                            #region Click Export Button
                            try
                            {
                                // Reads the first message; a failure drops the file without a
                                // final status.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread69");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            

                            // index is the 1-based message position passed to GetSavingName.
                            int index = 0;

                            while (msg != null)
                            {
                                try
                                {
                                    // Per-file cap of 25 messages when strProductType is "1".
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;

                                    #region function

                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        // The MAPI form supplies the attachment list and delivery
                                        // time used below and is passed to GetSavingName.
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        // ErrCode chooses between the per-file folder and the flat
                                        // destination for the .html name.
                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".html";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".html";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".html";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread70");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    int count = 1;
                                    try
                                    {

                                        // Numbered retries until a free .html name is found.
                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                            }
                                            count++;

                                        }

                                        // Paths over 250 characters are truncated to 250
                                        // characters plus .html, with collisions numbered from _0.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".html";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".html";

                                                count++;
                                            }
                                        }

                                        // An empty probe file checks the name can be created;
                                        // otherwise the numbered fallback <n>.html in destFullPath
                                        // is used.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".html";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread71");
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".html";
                                    }



                                    try
                                    {
                                        // BodyEncoding is set to UTF-8 again right before saving,
                                        // so the HTML bytes read back below can be decoded as
                                        // UTF-8.
                                        msg.BodyEncoding = Encoding.UTF8;
                                        // First pass: the library renders the message to HTML at
                                        // SavingFileName; a failure skips the message without
                                        // counting it.
                                        msg.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultHtml);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread72");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }



                                    // The rendered page is read back as bytes so it can be
                                    // embedded after the header block and written again to the
                                    // same path.
                                    byte[] fileData = System.IO.File.ReadAllBytes(SavingFileName);

                                    string strAttachments = string.Empty;
                                    string strDate = string.Empty;

                                    try
                                    {
                                        // The MAPI delivery time is tried first; if reading it
                                        // throws, the MIME Date is used instead.
                                        strDate = mapiMessage.DeliveryTime.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread73");
                                        strDate = msg.Date.ToString();
                                    }

                                    try
                                    {
                                        if (msg.CC.Count > 0)
                                        {
                                            msg.CC.ToString();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread74");
                                    }

                                    strAttachments = string.Empty;
                                    try
                                    {
                                        // Each attachment of the MAPI message is saved as a file
                                        // and its name is collected, separated by ";", for the
                                        // header line.
                                        foreach (Aspose.Email.Mapi.MapiAttachment att in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            // Name fallback order: LongFileName, then DisplayName,
                                            // then FileName; an attachment with none of them keeps
                                            // an empty name and is neither listed nor saved.
                                            if (att.LongFileName != null)
                                                attachmentName = att.LongFileName;
                                            else if (att.DisplayName != null)
                                                attachmentName = att.DisplayName;
                                            else if (att.FileName != null)
                                                attachmentName = att.FileName;

                                            if (attachmentName.Length > 0)
                                            {
                                                strAttachments += attachmentName;
                                                strAttachments += ";";

                                                // Characters that are not allowed or are awkward in
                                                // file names are replaced with '_': a:b/c?.pdf
                                                // becomes a_b_c_.pdf. The unmodified name was
                                                // already added to the list for the header.
                                                attachmentName = attachmentName.Replace(':', '_');
                                                attachmentName = attachmentName.Replace('*', '_');
                                                attachmentName = attachmentName.Replace('?', '_');
                                                attachmentName = attachmentName.Replace('>', '_');
                                                attachmentName = attachmentName.Replace('<', '_');
                                                attachmentName = attachmentName.Replace('|', '_');
                                                attachmentName = attachmentName.Replace('"', '_');
                                                attachmentName = attachmentName.Replace('\\', '_');
                                                attachmentName = attachmentName.Replace('/', '_');
                                                attachmentName = attachmentName.Replace('\t', '_');
                                                attachmentName = attachmentName.Replace('\n', '_');

                                                // GetUniqueFilePath receives the intended path
                                                // inside the Attachments folder, and the attachment
                                                // is saved at the path it returns.
                                                string attachmentPath = GetUniqueFilePath(destFullPathAttachments + "/" + attachmentName);

                                                att.Save(attachmentPath);
                                            }


                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread75");
                                    }

                                    string strBody = string.Empty;
                                    string strCharacterSets = string.Empty;
                                    strCharacterSets = "utf-8";

                                    // The wrapper declares UTF-8 in a meta tag because the page is
                                    // written back with Encoding.UTF8 below.
                                    strBody = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html;charset=" + strCharacterSets + "\"></head><body>";

                                    try
                                    {
                                        // Uses the MAPI delivery time when its text is not empty,
                                        // otherwise the MIME Date; any exception just leaves the
                                        // date line out.
                                        if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                        {
                                            strBody = strBody + "<b>Date : " + mapiMessage.DeliveryTime.ToString() + "</b><br />";
                                        }
                                        else if (msg.Date.ToString().Length > 0)
                                        {
                                            strBody = strBody + "<b>Date : " + msg.Date.ToString() + "</b><br />";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread76");
                                    }

                                    try
                                    {
                                        if (msg.From.ToString().Length > 0)
                                        {
                                            strBody = strBody + "<b>From : " + System.Net.WebUtility.HtmlEncode(msg.From.ToString()) + "</b><br />";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread77");
                                    }

                                    try
                                    {
                                        if (msg.To.ToString().Length > 0)
                                        {
                                            // The To line is added only when the recipient list
                                            // renders to non-empty text; an exception leaves the
                                            // line out.
                                            strBody = strBody + "<b>To : " + System.Net.WebUtility.HtmlEncode(msg.To.ToString()) + "</b><br />";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread78");
                                    }

                                    try
                                    {
                                        // Cc and Bcc lines are added only when their collections
                                        // have entries.
                                        if (msg.CC.Count > 0)
                                        {
                                            strBody = strBody + "<b>Cc : " + System.Net.WebUtility.HtmlEncode(msg.CC.ToString()) + "</b><br />";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread79");
                                    }

                                    try
                                    {
                                        if (msg.Bcc.Count > 0)
                                        {
                                            strBody = strBody + "<b>BCc : " + System.Net.WebUtility.HtmlEncode(msg.Bcc.ToString()) + "</b><br />";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread80");
                                    }

                                    try
                                    {
                                        // The subject line is HTML-encoded like the address lines;
                                        // an exception leaves it out.
                                        if (msg.Subject.ToString().Length > 0)
                                        {
                                            strBody = strBody + "<b>Subject : " + System.Net.WebUtility.HtmlEncode(msg.Subject.ToString()) + "</b><br />";
                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread81");
                                    }


                                    // The attachment names collected above form one line, such as
                                    // "a.pdf;b.png;".
                                    if (strAttachments.Length > 0)
                                    {
                                        strBody = strBody + "<b>Attachment : " + System.Net.WebUtility.HtmlEncode(strAttachments.ToString()) + "</b><br />";
                                    }

                                    // The library's HTML output is appended after the header
                                    // lines, decoded from the bytes as UTF-8.
                                    strBody += "\r\n";
                                    strBody += System.Text.Encoding.UTF8.GetString(fileData);

                                    strBody += "</body></html>";

                                    try
                                    {
                                        // Second pass: the combined page replaces the first-pass
                                        // file at the same path; a failure here is only logged and
                                        // the first-pass page stays.
                                        System.IO.File.WriteAllBytes(SavingFileName, Encoding.UTF8.GetBytes(strBody));
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread82");
                                    }

                                    // The message counts as exported once the first-pass save
                                    // succeeded, even if the rewrite failed.
                                    iExportedMailCount++;
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread83");
                                }

                                // Shared read with retry, ending on a null message or when the
                                // known total is reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread84");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }

                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                            }

                            #endregion
                            // Releases the reader and stream, then records Aborted or Complete for
                            // this file.
                            reader.Dispose();
                            fileStream.Close();
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }

                        // Logs the destination root once for the whole branch.
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");
                        #region Complete

                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An escaped exception is logged and ends the branch without the
                        // completion callbacks.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread86");
                    }
                    #endregion
                }
                // Branch 5 saves each message as an .mht file using the library's MHTML output
                // and, separately, writes its attachments into an Attachments folder next to the
                // pages.
                if (iExportType == 5)
                {
                    #region Save as MHT
                    try
                    {
                        foreach (string mboxFile in inputListFin)
                        {
                            // IntermediateProgress is reset before the stop check here, so a
                            // stopped run still clears it once more.
                            IntermediateProgress = 0;
                            if(StopFlag == true)
                            {
                                break;
                            }
                            int ErrCode = 0;

                            string strFileName = "";

                            string strExtension = "";
                            

                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // The base file name without its extension is kept in strExtension
                                // for the per-file folder.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread88");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";

                            string RootFolderTemp = "";

                            try
                            {
                                // First character of the matching inputListTab2 entry selects the
                                // folder derivation.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread89");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // Per-file output folder <dest>/<RootFolderTemp>/<name>, created
                                // with any missing levels.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread90");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // ErrCode follows the folder's existence after creation.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread91");
                                ErrCode = 1;
                            }

                            string destFullPathAttachments = "";
                            try
                            {
                                // As in the HTML branch, a failure creating the Attachments folder
                                // sets ErrCode to 1 and moves this file's .mht files to the flat
                                // destination.
                                destFullPathAttachments = destFullPath + "/Attachments";

                                System.IO.Directory.CreateDirectory(destFullPathAttachments);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread92");
                                ErrCode = 1;
                            }

                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the source read-only and starts the counting thread.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread93");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // Inserts the three status rows for this file.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread94");
                                continue;
                            }


                            #region Click Export Button
                            try
                            {
                                // Reads the first message; a failure drops the file.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread95");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            

                            // index numbers this file's messages from 1 for GetSavingName.
                            int index = 0;
                            while (msg != null)
                            {
                                try
                                {
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;

                                    #region function


                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        // The MAPI form supplies the attachments saved below and
                                        // is passed to GetSavingName.
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".mht";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".mht";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".mht";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread96");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    int count = 1;
                                    try
                                    {

                                        // Numbered retries until a free .mht name is found.
                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".mht";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".mht";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".mht";
                                            }
                                            count++;

                                        }

                                        // Paths over 250 characters are truncated and numbered
                                        // from _0, as in the other branches.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".mht";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".mht";

                                                count++;
                                            }
                                        }

                                        // The probe file checks the name is usable; otherwise the
                                        // numbered fallback <n>.mht is used.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".mht";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread97");
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".mht";
                                    }



                                    try
                                    {
                                        msg.BodyEncoding = Encoding.UTF8;
                                        // Writes the message as MHTML; a failure skips it without
                                        // counting it or saving its attachments.
                                        msg.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultMhtml);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread98");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }

                                    string strAttachments = string.Empty;
                                    try
                                    {
                                        // Attachments are also written as separate files, using
                                        // the same name fallback order and character replacement
                                        // as the HTML branch.
                                        foreach (Aspose.Email.Mapi.MapiAttachment att in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (att.LongFileName != null)
                                                attachmentName = att.LongFileName;
                                            else if (att.DisplayName != null)
                                                attachmentName = att.DisplayName;
                                            else if (att.FileName != null)
                                                attachmentName = att.FileName;

                                            if (attachmentName.Length > 0)
                                            {
                                                // strAttachments is filled with the original
                                                // attachment names; in this branch nothing reads it
                                                // afterwards.
                                                strAttachments += attachmentName;
                                                strAttachments += ";";

                                                attachmentName = attachmentName.Replace(':', '_');
                                                attachmentName = attachmentName.Replace('*', '_');
                                                attachmentName = attachmentName.Replace('?', '_');
                                                attachmentName = attachmentName.Replace('>', '_');
                                                attachmentName = attachmentName.Replace('<', '_');
                                                attachmentName = attachmentName.Replace('|', '_');
                                                attachmentName = attachmentName.Replace('"', '_');
                                                attachmentName = attachmentName.Replace('\\', '_');
                                                attachmentName = attachmentName.Replace('/', '_');
                                                attachmentName = attachmentName.Replace('\t', '_');
                                                attachmentName = attachmentName.Replace('\n', '_');

                                                // The sanitized name is passed through
                                                // GetUniqueFilePath before saving into this file's
                                                // Attachments folder.
                                                string attachmentPath = GetUniqueFilePath(destFullPathAttachments + "/" + attachmentName);

                                                att.Save(attachmentPath);
                                            }


                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread99");
                                    }

                                    // Counted after the MHTML save succeeded; attachment failures
                                    // above are only logged.
                                    iExportedMailCount++;
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread100");
                                }

                                // Shared read with retry, ending on a null message or when the
                                // known total is reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread101");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }
                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());

                            }

                            #endregion
                            // Releases this file's reader and stream, then records its status.
                            reader.Dispose();
                            fileStream.Close();
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }

                        // Logs the destination root once after all files.
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");

                        #region Complete

                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An escaped exception is logged and ends the branch without the
                        // completion callbacks.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread102");
                    }
                    #endregion
                }
                // Branch 6 writes one CSV file per MBOX file, with a quoted header row and one row
                // per message built by GetCSVStringFromEmail; attachments go into an Attachments
                // folder. This branch has no try of its own, so an escaped exception reaches the
                // method's final catch.
                if (iExportType == 6)
                {
                    #region Save as CSV

                    // Both paths are declared outside the file loop, so a file whose Attachments
                    // folder is not created keeps the previous file's attachments path.
                    string strCSVFilePath = "";
                    string strAttachmentsPath = "";


                    foreach (string mboxFile in inputListFin)
                    {
                        if(StopFlag == true)
                        {
                            break;
                        }
                        IntermediateProgress = 0;
                        string strFileName = "";

                        string strExtension = "";

                        
                        #region file name

                        try
                        {
                            System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                            strFileName = fInfo.Name;
                            strExtension = fInfo.Extension;

                            if (fInfo.Length <= 0)
                            {
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            // strExtension is reused for the base file name, which names both the
                            // per-file folder and its CSV file.
                            strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread104");
                            continue;
                        }

                        #endregion

                        #region Select Folder

                        string label = "";

                        string RootFolderTemp = "";

                        try
                        {
                            // Same D / non-D derivation of RootFolderTemp as the other branches.
                            label = inputListTab2[iFileCount];
                            label = label.Substring(0, 1);
                            if (label == "D")
                            {
                                RootFolderTemp = RootFolder[iFileCount];
                                int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                if (RootIndex != -1)
                                {
                                    RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                    RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                    }
                                    else
                                    {
                                        RootFolderTemp = "";
                                    }

                                }
                            }
                            else
                            {
                                int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                if (RootIndex != -1)
                                {
                                    string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                    RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                        RootFolderTemp = ParentFolder;
                                    }


                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread105");
                            continue;
                        }

                        #endregion

                        string strCSVFolderPath = "";
                        try
                        {
                            // Per-file folder, for example /out/Work/Inbox for Work/Inbox.mbox
                            // under the root.
                            if (RootFolderTemp.Length == 0)
                            {
                                strCSVFolderPath = strDestFilePath + "/" + strExtension;
                            }
                            else
                            {
                                strCSVFolderPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                            }

                            System.IO.Directory.CreateDirectory(strCSVFolderPath);
                            strCSVFilePath = strCSVFolderPath;
                            // The CSV file takes the folder's name: /out/Work/Inbox/Inbox.csv.
                            strCSVFilePath = strCSVFilePath + "/" + strExtension + ".csv";
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread106");
                            continue;
                        }

                        try
                        {
                            int count = 1;
                            // Numbered retries until the CSV name is free: Inbox.csv, then
                            // Inbox_1.csv, Inbox_2.csv.
                            while (System.IO.File.Exists(strCSVFilePath))
                            {
                                strCSVFilePath = strCSVFolderPath + "/" + strExtension + "_" + count.ToString();
                                strCSVFilePath = strCSVFilePath + ".csv";
                                count++;
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread107");
                            // If the existence checks throw, the plain name Inbox.csv is used;
                            // rows are then appended to it.
                            strCSVFilePath = strCSVFolderPath;
                            strCSVFilePath += "/";
                            strCSVFilePath += strExtension;
                            strCSVFilePath += ".csv";
                        }

                        try
                        {
                            // The Attachments folder is created only when the per-file folder
                            // exists.
                            if (System.IO.Directory.Exists(strCSVFolderPath))
                            {
                                strAttachmentsPath = strCSVFolderPath + "/Attachments";

                                System.IO.Directory.CreateDirectory(strAttachmentsPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread108");

                        }

                        System.IO.FileStream fileStream = null;
                        Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                        Aspose.Email.MailMessage msg = null;
                        try
                        {
                            // Opens the source read-only, zeroes the counters and starts
                            // GetTotalMailsCount.
                            fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                            iExportedMailCount = 0;
                            iTotalMailCount = 0;

                            System.Threading.Thread GetTotalMailCountThread;
                            GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                            GetTotalMailCountThread.Start();
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread109");
                            TotMailCountList.Insert(iFileCount, 0);
                            TotExportedCountList.Insert(iFileCount, 0);
                            ExportedStatusList.Insert(iFileCount, "Skipped");
                            iFileCount++;
                            iFileCountForDisplay++;
                            continue;
                        }

                        try
                        {
                            // Inserts this file's status rows before its messages are read.
                            TotMailCountList.Insert(iFileCount, iTotalMailCount);
                            ExportedStatusList.Insert(iFileCount, "InProgress");
                            TotExportedCountList.Insert(iFileCount, 0);
                            iFileCountForDisplay++;
                            if (iTotalMailCount <= 0)
                            {
                                IntermediateProgressValue = 0;
                            }
                            else
                            {
                                IntermediateProgressValue = ProgressValue/iTotalMailCount;
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread110");
                            continue;
                        }

                        #region read message
                        try
                        {
                            // Reads the first message and enters the goto loop at NextStep, as in
                            // the PST branch.
                            msg = reader.ReadNextMessage();
                            msg.BodyEncoding = Encoding.UTF8;
                            goto NextStep;
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread111");
                            reader.Dispose();
                            fileStream.Close();
                            iFileCount++;
                            continue;
                        }
                        
                    // Top of the per-message goto loop; NextStep jumps back here while a next
                    // message was read.
                    nextmessage:

                        try
                        {
                            // Per-file cap of 25 rows when strProductType is "1"; end then
                            // releases the reader and marks the file.
                            if (strProductType == "1")
                            {
                                if (iExportedMailCount >= 25)
                                {
                                    goto end;
                                }
                            }

                            try
                            {
                                #region Function

                                Aspose.Email.Mapi.MapiMessage mapiMessage = null;

                                try
                                {
                                    // The MAPI form is passed to GetCSVStringFromEmail along with
                                    // the MIME form; if conversion fails the message is skipped.
                                    mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread112");

                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;
                                    goto NextStep;
                                }



                                try
                                {
                                    // The header row is written only when the CSV file does not
                                    // exist yet, so it is created with the first message of the
                                    // file; later messages find the file and only append.
                                    if (!System.IO.File.Exists(strCSVFilePath))
                                    {
                                        // Eight quoted column titles in one line with no trailing
                                        // newline; each data row supplies its own leading line
                                        // break.
                                        string newLine = string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\"", "Date", "Subject", "Body", "From:", "To:", "CC:", "Attachments:", "Attachments Path:");
                                        System.IO.File.WriteAllText(strCSVFilePath, newLine, Encoding.UTF8);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread113");
                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;
                                    goto NextStep;
                                }



                                string str = string.Empty;
                                try
                                {
                                    // GetCSVStringFromEmail builds one row and is given the
                                    // Attachments folder path; each row is preceded by \r\n, so
                                    // the header stays on the first line and the file does not end
                                    // with a line break.
                                    str = GetCSVStringFromEmail(mapiMessage, msg, strAttachmentsPath);
                                    System.IO.File.AppendAllText(strCSVFilePath, "\r\n");
                                    System.IO.File.AppendAllText(strCSVFilePath, str);
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread114");
                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;
                                    goto NextStep;
                                }


                                #endregion

                                // Counted once the row was appended; a failure while building or
                                // appending the row skips the message uncounted.
                                iExportedMailCount++;
                                try
                                {
                                    TotExportedCountList[iFileCount] = iExportedMailCount;
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread115");
                                }

                                // A stop request jumps to end after the row is written, which
                                // marks the file Aborted.
                                if (StopFlag == true)
                                {
                                    goto end;
                                }
                                // The MAPI copy of the message is disposed after its row is
                                // written.
                                if (mapiMessage != null)
                                {
                                    mapiMessage.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread116");
                            }

                            // Shared read with retry: a null from the reader ends the file, other
                            // read errors are retried while the known total is not reached.
                            bool ErrorFlag = true;
                            while (ErrorFlag == true)
                            {
                                try
                                {
                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;
                                    ErrorFlag = false;
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread117");

                                    if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                    {
                                        msg = null;
                                        break;
                                    }
                                }
                            }

                            // Refreshes the per-message step now that the count may be known.
                            if (iTotalMailCount != 0)
                            {
                                IntermediateProgressValue = ProgressValue / iTotalMailCount;
                            }

                            BeginInvokeOnMainThread(() => HideFirstProgressBar());
                            BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread118");
                        }
                    #endregion
                    // Loops back while a next message was read; otherwise falls through to end.
                    NextStep:
                        if (msg != null)
                        {
                            goto nextmessage;
                        }

                    // End-of-file cleanup: releases the message, reader and stream, records
                    // Aborted or Complete and advances iFileCount.
                    end:
                        if (msg != null)
                        {
                            msg.Dispose();
                        }
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                        fileStream.Close();

                        if (StopFlag == true)
                        {
                            ExportedStatusList[iFileCount] = "Aborted";
                        }
                        else
                        {
                            ExportedStatusList[iFileCount] = "Complete"; ;
                        }
                        // Advances the file index after the status is written, keeping the three
                        // lists aligned.
                        iFileCount++;

                        #region Update progress bar count


                        BeginInvokeOnMainThread(() => UpdateExportStatus());
                        BeginInvokeOnMainThread(() => UpdateProgressBar());

                        
                        Log.WriteLog("Path : " + mboxFile);
                        if (iTotalMailCount == 0)
                        {
                            Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                        }
                        else
                        {
                            Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                        }
                        Log.WriteLog("\n");

                        #endregion

                    }
                    #region Update progress bar count

                    // Hides the first progress bar once after all files, before the completion
                    // callbacks.
                    BeginInvokeOnMainThread(() => HideFirstProgressBar());

                    #endregion

                    Log.WriteLog("Destination Path : " + strDestFilePath);
                    Log.WriteLog("\n");
                    // outPST is assigned only in the PST branch, so in this branch the check finds
                    // it null.
                    if (outPST != null)
                    {
                        outPST.Dispose();
                    }

                    #region Complete


                    // Completion callbacks are queued after the file loop ends, whether it
                    // finished or was stopped.
                    BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                    BeginInvokeOnMainThread(() => OnExportComplete());


                    #endregion

                    #endregion
                }

                // Branch 7 makes one PDF per message: the message is rendered to HTML, wrapped
                // with a header block, converted by the HTML-to-PDF converter, and its attachments
                // are embedded in the PDF. The intermediate HTML file is deleted after each
                // message, and a scratch folder in the system temp folder holds the attachments.
                if (iExportType == 7)
                {
                    #region Save as PDF

                    string tempDirPath = "";
                    try
                    {
                        // The scratch folder is <temp>/MBOXConverter; it is emptied before each
                        // message and deleted after the branch.
                        tempDirPath = System.IO.Path.GetTempPath();
                        // Avoids a doubled separator: /tmp/ gives /tmp/MBOXConverter, and /tmp
                        // gives the same.
                        if (tempDirPath.Substring(tempDirPath.Length - 1, 1) == "/")
                        {
                            tempDirPath += "MBOXConverter";
                        }
                        else
                        {
                            tempDirPath += "/MBOXConverter";
                        }
                        if (!System.IO.Directory.Exists(tempDirPath))
                        {
                            System.IO.Directory.CreateDirectory(tempDirPath);
                        }

                        foreach (string mboxFile in inputListFin)
                        {
                            if(StopFlag == true)
                            {
                                break;
                            }
                            IntermediateProgress = 0;
                            int ErrCode = 0;

                            string strFileName = "";

                            string strExtension = "";
                            

                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // strExtension holds the base file name from here on, for the
                                // per-file folder.
                                strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread120");
                                ErrCode = 1;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";

                            string RootFolderTemp = "";

                            try
                            {
                                // First character of the matching inputListTab2 entry selects the
                                // folder derivation.
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                        RootIndex = RootFolderTemp.LastIndexOf("/", StringComparison.CurrentCulture);
                                        if (RootIndex != -1)
                                        {
                                            RootFolderTemp = RootFolderTemp.Substring(0, RootIndex);
                                        }
                                        else
                                        {
                                            RootFolderTemp = "";
                                        }

                                    }
                                }
                                else
                                {
                                    int RootIndex = mboxFile.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                    if (RootIndex != -1)
                                    {
                                        string ParentFolder = mboxFile.Remove(RootIndex, mboxFile.Length - RootIndex);
                                        RootIndex = ParentFolder.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
                                        if (RootIndex != -1)
                                        {
                                            ParentFolder = ParentFolder.Substring(RootIndex + 1, ParentFolder.Length - RootIndex - 1);
                                            RootFolderTemp = ParentFolder;
                                        }


                                    }

                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread121");
                                continue;
                            }

                            #endregion

                            string destFullPath = "";
                            try
                            {
                                // Builds the per-file folder under strDestFilePath; the PDFs and,
                                // briefly, the intermediate HTML files are written there.
                                if (RootFolderTemp.Length == 0)
                                {
                                    destFullPath = strDestFilePath + "/" + strExtension;
                                }
                                else
                                {
                                    destFullPath = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension;
                                }

                                System.IO.Directory.CreateDirectory(destFullPath);
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread122");
                                ErrCode = 1;
                                continue;
                            }

                            try
                            {
                                // ErrCode 0 keeps the PDFs in the per-file folder; 1 puts them
                                // directly in strDestFilePath.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    ErrCode = 0;
                                }
                                else
                                {
                                    ErrCode = 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread123");
                                ErrCode = 1;
                            }

                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the source read-only and starts the counting thread.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread124");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // Inserts this file's status rows.
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                iFileCountForDisplay++;
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread125");
                                continue;
                            }

                            #region Click Export Button
                            try
                            {
                                // Reads the first message; a failure drops the file.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread126");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }
                            

                            int index = 0;

                            // One PDF per pass of this loop; the loop ends when no further message
                            // is read.
                            while (msg != null)
                            {
                                try
                                {
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }
                                    index++;


                                    #region function

                                    Aspose.Email.Mapi.MapiMessage mapiMessage = null;
                                    string SavingFileName;
                                    string SavingFileNameTemp = "";
                                    try
                                    {
                                        mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(msg, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat);

                                        SavingFileNameTemp = GetSavingName(mapiMessage, msg, index);

                                        if (ErrCode == 0)
                                        {
                                            if (RootFolderTemp.Length == 0)
                                            {
                                                // The intermediate file gets an .html name in the
                                                // final folder; its name is later turned into the
                                                // PDF name.
                                                SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + ".html";
                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + ".html";
                                            }

                                        }
                                        else
                                        {
                                            SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + ".html";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread127");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;

                                    }


                                    int count = 1;
                                    try
                                    {

                                        // Numbered retries make the .html name unique, which also
                                        // spreads the PDF names.
                                        while (System.IO.File.Exists(SavingFileName))
                                        {

                                            if (ErrCode == 0)
                                            {
                                                if (RootFolderTemp.Length == 0)
                                                {
                                                    SavingFileName = strDestFilePath + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                                }
                                                else
                                                {
                                                    SavingFileName = strDestFilePath + "/" + RootFolderTemp + "/" + strExtension + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                                }

                                            }
                                            else
                                            {
                                                SavingFileName = strDestFilePath + "/" + SavingFileNameTemp + "_" + count.ToString() + ".html";
                                            }
                                            count++;

                                        }

                                        // Over-long .html paths are truncated to 250 characters
                                        // and numbered from _0.
                                        if (SavingFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            SavingFileName = TruncatedFileName;
                                            SavingFileName += ".html";
                                            count = 0;
                                            while (System.IO.File.Exists(SavingFileName))
                                            {
                                                SavingFileName = TruncatedFileName + "_" + count.ToString() + ".html";

                                                count++;
                                            }
                                        }

                                        // The probe file checks the name is usable; otherwise the
                                        // numbered fallback <n>.html is used.
                                        System.IO.File.Create(SavingFileName).Close();
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        else
                                        {
                                            SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".html";
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread128");
                                        SavingFileName = destFullPath + "/" + (iExportedMailCount + 1).ToString() + ".html";
                                    }




                                    try
                                    {
                                        msg.BodyEncoding = Encoding.UTF8;
                                        // Renders the message to HTML at SavingFileName; a failure
                                        // skips the message.
                                        msg.Save(SavingFileName, Aspose.Email.SaveOptions.DefaultHtml);
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread129");

                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }



                                    int length = SavingFileName.Length;
                                    string PdfFileName = "";
                                    try
                                    {                                        
                                        // Turns the HTML name into the PDF name by dropping its
                                        // last four characters: /out/Inbox/Meeting.html becomes
                                        // /out/Inbox/Meeting. and then /out/Inbox/Meeting.pdf.
                                        PdfFileName = SavingFileName.Substring(0, length-4);
                                        PdfFileName += "pdf";

                                        // If the PDF path is longer than 250 characters, the HTML
                                        // path is cut to 250 characters and .pdf appended, with
                                        // _0, _1 tried on collisions.
                                        if (PdfFileName.Length > 250)
                                        {
                                            string TruncatedFileName = SavingFileName.Remove(250, SavingFileName.Length - 250);
                                            PdfFileName = TruncatedFileName;
                                            PdfFileName += ".pdf";
                                            count = 0;
                                            while (System.IO.File.Exists(PdfFileName))
                                            {
                                                PdfFileName = TruncatedFileName + "_" + count.ToString() + ".pdf";

                                                count++;
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread130");

                                        // A failure while naming the PDF skips the message and
                                        // deletes the intermediate HTML file.
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        if (System.IO.File.Exists(SavingFileName))
                                        {
                                            System.IO.File.Delete(SavingFileName);
                                        }
                                        continue;
                                    }


                                    // The rendered HTML is read back as bytes to be placed after
                                    // the header block.
                                    byte[] fileData = System.IO.File.ReadAllBytes(SavingFileName);

                                    string strAttachments = string.Empty;
                                    string strDate = string.Empty;

                                    try
                                    {
                                        strDate = mapiMessage.DeliveryTime.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread131");
                                        strDate = msg.Date.ToString();
                                    }

                                    try
                                    {
                                        if (msg.CC.Count > 0)
                                        {
                                            msg.CC.ToString();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread132");
                                    }

                                    try
                                    {
                                        // The scratch folder is emptied before this message's
                                        // attachments are saved, so the PDF embeds only this
                                        // message's files.
                                        foreach (string file in System.IO.Directory.EnumerateFiles(tempDirPath, "*.*", System.IO.SearchOption.AllDirectories))
                                        {
                                            System.IO.File.Delete(file);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread133");
                                    }

                                    strAttachments = string.Empty;
                                    try
                                    {
                                        // Every attachment is saved into the scratch folder under
                                        // a name taken from LongFileName, DisplayName or FileName.
                                        foreach (Aspose.Email.Mapi.MapiAttachment att in mapiMessage.Attachments)
                                        {
                                            string attachmentName = string.Empty;
                                            if (att.LongFileName != null)
                                                attachmentName = att.LongFileName;
                                            else if (att.DisplayName != null)
                                                attachmentName = att.DisplayName;
                                            else if (att.FileName != null)
                                                attachmentName = att.FileName;

                                            if (attachmentName.Length > 0)
                                            {
                                                strAttachments += attachmentName;
                                                // Names are joined with "; " for the header line of
                                                // the page.
                                                strAttachments += "; ";
                                            }


                                            // Unlike the HTML branch, the character replacement
                                            // and save run for every attachment, including one
                                            // whose name stayed empty.
                                            attachmentName = attachmentName.Replace(':', '_');
                                            attachmentName = attachmentName.Replace('*', '_');
                                            attachmentName = attachmentName.Replace('?', '_');
                                            attachmentName = attachmentName.Replace('>', '_');
                                            attachmentName = attachmentName.Replace('<', '_');
                                            attachmentName = attachmentName.Replace('|', '_');
                                            attachmentName = attachmentName.Replace('"', '_');
                                            attachmentName = attachmentName.Replace('\\', '_');
                                            attachmentName = attachmentName.Replace('/', '_');
                                            attachmentName = attachmentName.Replace('\t', '_');
                                            attachmentName = attachmentName.Replace('\n', '_');

                                            // GetUniqueFilePath receives the target path in the
                                            // scratch folder and the attachment is saved at the
                                            // path it returns.
                                            string attachmentPath = GetUniqueFilePath(tempDirPath + "/" + attachmentName);

                                            att.Save(attachmentPath);

                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread134");
                                    }

                                    #region Convert to HTML string

                                    {
                                        string strBody = string.Empty;

                                        string strCharacterSets = string.Empty;

                                        strCharacterSets = "utf-8";

                                        // The page declares UTF-8, matching the UTF-8 decoding of
                                        // the rendered HTML appended below.
                                        strBody = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html;charset=" + strCharacterSets + "\"></head><body>";

                                        try
                                        {
                                            // Delivery time from the MAPI form when its text is
                                            // non-empty, otherwise the MIME Date; failures only
                                            // drop the line.
                                            if (mapiMessage.DeliveryTime.ToString().Length > 0)
                                            {
                                                strBody = strBody + "<b>Date : " + mapiMessage.DeliveryTime.ToString() + "</b><br />";
                                            }
                                            else if (msg.Date.ToString().Length > 0)
                                            {
                                                strBody = strBody + "<b>Date : " + msg.Date.ToString() + "</b><br />";
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread135");
                                        }

                                        try
                                        {
                                            if (msg.From.ToString().Length > 0)
                                            {
                                                // Address and subject lines are HTML-encoded so
                                                // angle brackets display as text.
                                                strBody = strBody + "<b>From : " + System.Net.WebUtility.HtmlEncode(msg.From.ToString()) + "</b><br />";
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread136");
                                        }

                                        try
                                        {
                                            if (msg.To.ToString().Length > 0)
                                            {
                                                strBody = strBody + "<b>To : " + System.Net.WebUtility.HtmlEncode(msg.To.ToString()) + "</b><br />";
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread137");
                                        }

                                        try
                                        {
                                            if (msg.CC.Count > 0)
                                            {
                                                strBody = strBody + "<b>Cc : " + System.Net.WebUtility.HtmlEncode(msg.CC.ToString()) + "</b><br />";
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread138");
                                        }

                                        try
                                        {
                                            if (msg.Bcc.Count > 0)
                                            {
                                                strBody = strBody + "<b>BCc : " + System.Net.WebUtility.HtmlEncode(msg.Bcc.ToString()) + "</b><br />";
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread139");
                                        }

                                        try
                                        {
                                            if (msg.Subject.ToString().Length > 0)
                                            {
                                                strBody = strBody + "<b>Subject : " + System.Net.WebUtility.HtmlEncode(msg.Subject.ToString()) + "</b><br />";
                                            }


                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread140");
                                        }


                                        // Lists the attachment names, for example "a.pdf; b.png;
                                        // ", as one header line.
                                        if (strAttachments.Length > 0)
                                        {
                                            strBody = strBody + "<b>Attachment : " + System.Net.WebUtility.HtmlEncode(strAttachments.ToString()) + "</b><br />";
                                        }

                                        strBody += "\r\n";
                                        // The rendered HTML follows the header block, decoded as
                                        // UTF-8.
                                        strBody += System.Text.Encoding.UTF8.GetString(fileData);
                                            
                                        strBody += "</body></html>";
                                        #endregion
                                        {
                                            // Conversion uses the WebKit-based HTML-to-PDF
                                            // converter; its settings object is created per
                                            // message.
                                            Syncfusion.HtmlConverter.WebKitConverterSettings webKitSettings = new Syncfusion.HtmlConverter.WebKitConverterSettings();
                                            {
                                                Syncfusion.Pdf.PdfDocument pdfDocument = null;
                                                try
                                                {
                                                    //Instantiate HTML to PDF converter with WebKit rendering engine.
                                                    Syncfusion.HtmlConverter.HtmlToPdfConverter htmlConverter = new Syncfusion.HtmlConverter.HtmlToPdfConverter();

                                                    // The system temp folder is passed to Convert as the
                                                    // base path for the HTML string, and WebKitPath is
                                                    // set to the relative folder name QtBinariesMac.
                                                    string currPath = System.IO.Path.GetTempPath();

                                                    webKitSettings.WebKitPath = "QtBinariesMac";

                                                    //Set WebKit Path.
                                                    htmlConverter.ConverterSettings = webKitSettings;
                                                    //Convert 

                                                    pdfDocument = htmlConverter.Convert(strBody, currPath);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread141");

                                                    // A conversion failure skips the message: the next
                                                    // one is read, the intermediate HTML file is
                                                    // deleted, and continue restarts the message loop.
                                                    msg = reader.ReadNextMessage();
                                                    msg.BodyEncoding = Encoding.UTF8;
                                                    if (System.IO.File.Exists(SavingFileName))
                                                    {
                                                        System.IO.File.Delete(SavingFileName);
                                                    }
                                                    continue;
                                                }

                                                try
                                                {
                                                    // When the message had named attachments, every file
                                                    // in the scratch folder, including subfolders, is
                                                    // embedded in the PDF under its full path.
                                                    if (strAttachments.Length > 0)
                                                    {
                                                        foreach (string file in System.IO.Directory.EnumerateFiles(tempDirPath, "*.*", System.IO.SearchOption.AllDirectories))
                                                        {
                                                            byte[] read = System.IO.File.ReadAllBytes(file);
                                                            Syncfusion.Pdf.Interactive.PdfAttachment attachment = new Syncfusion.Pdf.Interactive.PdfAttachment(file, read);
                                                            pdfDocument.Attachments.Add(attachment);
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread142");
                                                }

                                                //Save the PDF file
                                                string PdfFileNameTemp = "";
                                                // Numbered retries make the PDF name unique:
                                                // Meeting.pdf, then Meeting_1.pdf, Meeting_2.pdf.
                                                count = 1;
                                                try
                                                {
                                                    length = PdfFileName.Length;
                                                    PdfFileNameTemp = PdfFileName.Substring(0, length-4);

                                                    // PdfFileNameTemp is the PDF path without its
                                                    // four-character .pdf ending, so the suffix goes
                                                    // before the extension.
                                                    while (System.IO.File.Exists(PdfFileName))
                                                    {
                                                        PdfFileName = PdfFileNameTemp + "_" + count.ToString() + ".pdf";

                                                        count++;
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread143");
                                                }
                                                System.IO.FileStream stream = null;
                                                try
                                                {
                                                    // FileMode.CreateNew fails if the file already
                                                    // exists, so an existing PDF is never overwritten
                                                    // even if one appears after the check above.
                                                    stream = new System.IO.FileStream(PdfFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
                                                    pdfDocument.Save(stream);
                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread144");

                                                    // On a save failure the document and stream are
                                                    // closed, the intermediate HTML is deleted and the
                                                    // next message is read.
                                                    pdfDocument.Close();
                                                    if (stream != null)
                                                        stream.Close();
                                                    msg = reader.ReadNextMessage();
                                                    msg.BodyEncoding = Encoding.UTF8;
                                                    if (System.IO.File.Exists(SavingFileName))
                                                    {
                                                        System.IO.File.Delete(SavingFileName);
                                                    }
                                                    continue;
                                                }


                                                // Closes the document and the output stream so the
                                                // PDF is complete on disk before the intermediate
                                                // HTML file is removed.
                                                if (pdfDocument != null)
                                                    pdfDocument.Close();
                                                if (stream != null)
                                                    stream.Close();
                                                // Only the PDF remains in the output folder; the
                                                // HTML was just a step toward it.
                                                if (System.IO.File.Exists(SavingFileName))
                                                {
                                                    System.IO.File.Delete(SavingFileName);
                                                }

                                                #region Update exported count
                                                // Counted after the PDF was saved.
                                                iExportedMailCount++;
                                                try
                                                {
                                                    TotExportedCountList[iFileCount] = iExportedMailCount;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread145");
                                                }

                                                if (StopFlag == true)
                                                {
                                                    // This break is inside plain blocks, not a loop, so
                                                    // it leaves the message loop once the current PDF is
                                                    // saved.
                                                    break;
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread146");
                                }

                                // Shared read with retry, ending on a null message or when the
                                // known total is reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread147");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }

                                #region Update OnProgress count

                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                                #endregion
                            }

                            #endregion
                            // Releases the reader and stream, then records this file's status.
                            reader.Dispose();
                            fileStream.Close();
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");

                        }

                        // Hides the first progress bar and logs the destination once after all
                        // files.
                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        Log.WriteLog("Destination Path : " + strDestFilePath);
                        Log.WriteLog("\n");
                        #region Complete


                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());


                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // An escaped exception is logged; the scratch folder cleanup below still
                        // runs.
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread148");
                    }

                    // Removes every file in the scratch folder and its subfolders, then the
                    // scratch folder itself.
                    try
                    {
                        foreach (string file in System.IO.Directory.EnumerateFiles(tempDirPath, "*.*", System.IO.SearchOption.AllDirectories))
                        {
                            System.IO.File.Delete(file);
                        }
                        // The non-recursive Directory.Delete throws if any subfolder remains; that
                        // exception is only logged.
                        System.IO.Directory.Delete(tempDirPath, false);
                    }
                    catch (Exception ex)
                    {
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread14801");
                    }
                    #endregion
                }


                // Branch 8 writes the messages into mbox files on disk, laid out as a folder
                // hierarchy in which each mailbox file X sits next to a folder X.sbd. Files with a
                // D label are written into a per-file mbox inside that hierarchy; all other files
                // are appended to one shared mbox at the top.
                if (iExportType == 8)
                {
                    #region Save as Thunderbird
                    try
                    {
                        // ErrCode 1 means no top-level folder was created, so D-labelled files are
                        // placed under strDestFilePath instead.
                        int ErrCode = 0;
                        string destFullPath = "";
                        // FindThunderbirdPath returns either a base path or the text "Not Found";
                        // the latter falls back to strDestFilePath.
                        string strThunderbirdPath = FindThunderbirdPath();

                        if (strThunderbirdPath == "Not Found")
                        {
                            strThunderbirdPath = strDestFilePath;
                        }

                        // The shared writer and its stream are used for every non-D file and
                        // released after the file loop.
                        Aspose.Email.Storage.Mbox.MboxrdStorageWriter fileWriter = null;
                        System.IO.FileStream destMBOXfileStream = null;

                        try
                        {
                            // An empty base path sets ErrCode 1 and skips creating the top-level
                            // folder and the shared mbox.
                            if (strThunderbirdPath.Length > 0)
                            {
                                destFullPath = strThunderbirdPath;
                                if (destFullPath.Length <= 0)
                                {
                                    ErrCode = 1;
                                    goto AfterFolderCreate;
                                }

                                DateTime dt = DateTime.Now;
                                // The timestamp uses the entry at index 15 of GetDateTimeFormats,
                                // so the folder name depends on the current culture.
                                string strTime = dt.GetDateTimeFormats()[15];

                                // Top-level folder: <base>/<fixed prefix><time>.sbd; the mbox
                                // written below gets the same name without .sbd.
                                destFullPath = destFullPath + "/" + "SyriRa_" + strTime + ".sbd";

                                // strDestFilePath and the display path are overwritten with the
                                // new folder, so the ErrCode 1 fallback and the final log line use
                                // it.
                                strDestFilePathForDisplay = destFullPath;
                                strDestFilePath = destFullPath;

                                try
                                {
                                    System.IO.Directory.CreateDirectory(destFullPath);
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread150");
                                }
                                // The shared mbox is opened only when the .sbd folder exists.
                                if (System.IO.Directory.Exists(destFullPath))
                                {
                                    try
                                    {
                                        // The shared mbox file is placed beside the .sbd folder,
                                        // named without the .sbd ending.
                                        string MboxPath = strThunderbirdPath + "/" + "SyriRa_" + strTime;
                                        try
                                        {
                                            // FileMode.Create truncates any existing file of that
                                            // name.
                                            destMBOXfileStream = new System.IO.FileStream(MboxPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                            fileWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(destMBOXfileStream, false);
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread151");
                                            if (fileWriter != null)
                                                fileWriter.Dispose();
                                            // If the shared mbox cannot be opened, an alert is
                                            // queued and the file loop still runs; non-D files
                                            // then fail to be written.
                                            BeginInvokeOnMainThread(() => MboxErrorAlert());
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread152");
                                    }
                                }
                            }
                            else
                            {
                                ErrCode = 1;
                            }

                        // Target of the early exit when the base path is empty; the empty
                        // statement after the label lets the label stand at the end of the block.
                        AfterFolderCreate:;
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread153");
                        }






                        try
                        {
                            foreach (string mboxFile in inputListFin)
                            {
                                if(StopFlag == true)
                                {
                                    break;
                                }
                                // Per-file writer and stream for a D-labelled file; they are
                                // closed at the end of each pass.
                                Aspose.Email.Storage.Mbox.MboxrdStorageWriter MboxWriter = null;
                                System.IO.FileStream mboxFileStream = null;

                                IntermediateProgress = 0;

                                string strFileName = "";

                                string strExtension = "";
                                

                                #region file name

                                try
                                {
                                    System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                    strFileName = fInfo.Name;
                                    strExtension = fInfo.Extension;

                                    // Empty files are recorded as Skipped with zero counts.
                                    if (fInfo.Length <= 0)
                                    {
                                        TotMailCountList.Insert(iFileCount, 0);
                                        TotExportedCountList.Insert(iFileCount, 0);
                                        ExportedStatusList.Insert(iFileCount, "Skipped");
                                        iFileCount++;
                                        iFileCountForDisplay++;
                                        continue;
                                    }

                                    strExtension = strFileName.Remove(strFileName.Length - strExtension.Length, strExtension.Length);

                                }
                                catch (Exception ex)
                                {
                                    // If the file cannot be inspected, both counters advance and
                                    // no status rows are added.
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread154");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }
                                #endregion

                                #region Select Folder

                                string label = "";

                                string RootFolderTemp = "";
                                string destRootPath = "";
                                try
                                {
                                    label = inputListTab2[iFileCount];
                                    label = label.Substring(0, 1);
                                    // Only D-labelled files get their own mbox inside the
                                    // hierarchy; for other labels nothing is set up here.
                                    if (label == "D")
                                    {
                                        try
                                        {
                                            // destRootPath is the .sbd folder created above, or
                                            // strDestFilePath when that failed.
                                            if (ErrCode == 1)
                                            {
                                                destRootPath = strDestFilePath;
                                            }
                                            else
                                            {
                                                destRootPath = destFullPath;
                                            }
                                            RootFolderTemp = RootFolder[iFileCount];
                                            int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                            if (RootIndex != -1)
                                            {
                                                // Here the file name is kept after the root is
                                                // removed, so the relative path ends with the file
                                                // itself, for example Work/Inbox.mbox.
                                                RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                            }
                                            string destPath = destRootPath;
                                            // getSubDirInfo splits the relative path into the
                                            // segments walked below; a null result leaves the file
                                            // without a writer.
                                            string[] subDirs = getSubDirInfo(RootFolderTemp);
                                            if (subDirs != null)
                                            {
                                                for (int i = 0; i < subDirs.Length; i++)
                                                {
                                                    string subDirsTemp = subDirs[i];
                                                    string parentPath = destPath;
                                                    // Each segment X adds an X.sbd folder under the
                                                    // current path and an empty file X in the parent.
                                                    // Example with segments Work and Inbox: <root>/Work
                                                    // and <root>/Work.sbd, then <root>/Work.sbd/Inbox
                                                    // and <root>/Work.sbd/Inbox.sbd.
                                                    destPath = destPath + "/" + subDirsTemp + ".sbd";

                                                    if (System.IO.Directory.Exists(destPath) == false)
                                                    {
                                                        System.IO.Directory.CreateDirectory(destPath);
                                                    }

                                                    if (System.IO.Directory.Exists(destPath))
                                                    {
                                                        try
                                                        {
                                                            string fullpath = parentPath + "/" + subDirsTemp;
                                                            // An existing file is left untouched; when the last
                                                            // segment's file already exists, no writer is opened
                                                            // for it.
                                                            if (System.IO.File.Exists(fullpath) == false)
                                                            {
                                                                // Only the last segment's file becomes a real
                                                                // mailbox that receives this file's messages; the
                                                                // earlier ones stay empty.
                                                                if (i == subDirs.Length - 1)
                                                                {
                                                                    try
                                                                    {
                                                                        // FileMode.Create creates the mailbox file, and the
                                                                        // writer appends messages to that stream.
                                                                        mboxFileStream = new System.IO.FileStream(fullpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                                                        MboxWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(mboxFileStream, false);
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        string err = string.Format("{0} exception caught", ex);
                                                                        Log.WriteErrorLog(" " + err + " in VC.Thread155");
                                                                        if (MboxWriter != null)
                                                                            MboxWriter.Dispose();
                                                                        BeginInvokeOnMainThread(() => MboxErrorAlert());

                                                                        // The exception is rethrown so the outer catch
                                                                        // records the file as Skipped and moves on.
                                                                        throw;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Empty placeholder files for the intermediate
                                                                    // folder levels, paired with their .sbd folders.
                                                                    System.IO.File.Create(fullpath).Close();
                                                                }



                                                            }

                    
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            string err = string.Format("{0} exception caught", ex);
                                                            Log.WriteErrorLog(" " + err + " in VC.Thread156");
                                                            throw;
                                                        }
                                                    }

                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure building the hierarchy records the file
                                            // as Skipped with zero counts.
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread157");
                                            TotMailCountList.Insert(iFileCount, 0);
                                            TotExportedCountList.Insert(iFileCount, 0);
                                            ExportedStatusList.Insert(iFileCount, "Skipped");
                                            iFileCount++;
                                            iFileCountForDisplay++;
                                            continue;
                                        }


                                    }

                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread158");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                #endregion



                                System.IO.FileStream fileStream = null;
                                Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;

                                Aspose.Email.MailMessage msg = null;
                                try
                                {
                                    // Opens the source read-only and starts the counting thread.
                                    fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                    reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                    iExportedMailCount = 0;
                                    iTotalMailCount = 0;

                                    System.Threading.Thread GetTotalMailCountThread;
                                    GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                    GetTotalMailCountThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread159");
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                try
                                {
                                    // In this branch iFileCountForDisplay is raised before the
                                    // status rows are inserted.
                                    iFileCountForDisplay++;
                                    TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                    ExportedStatusList.Insert(iFileCount, "InProgress");
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    if (iTotalMailCount <= 0)
                                    {
                                        IntermediateProgressValue = 0;
                                    }
                                    else
                                    {
                                        IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread160");
                                    iFileCount++;
                                    continue;
                                }

                                #region Read MboxReader
                                try
                                {
                                    // Reads the first message; a failure drops the file.
                                    msg = reader.ReadNextMessage();
                                    msg.BodyEncoding = Encoding.UTF8;
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread161");
                                    reader.Dispose();
                                    fileStream.Close();
                                    iFileCount++;
                                    continue;
                                }
                                

                                int index = 0;

                                while (msg != null)
                                {
                                    try
                                    {
                                        // Per-file cap of 25 messages when strProductType is "1".
                                        if (strProductType == "1")
                                        {
                                            if (iExportedMailCount >= 25)
                                            {
                                                break;
                                            }
                                        }
                                        index++;

                                        #region add in MboxrdStorageWriter

                                        try
                                        {
                                            // D-labelled files go to their own mailbox; every
                                            // other file is appended to the shared top-level mbox.
                                            if (label == "D")
                                            {
                                                try
                                                {
                                                    MboxWriter.WriteMessage(msg);
                                                    // The counter is raised only after WriteMessage
                                                    // returned.
                                                    iExportedMailCount++;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread162");
                                                    // After a write failure the per-file writer is
                                                    // disposed, and the loop continues with the next
                                                    // message.
                                                    if (MboxWriter != null)
                                                        MboxWriter.Dispose();
                                                }

                                            }
                                            else
                                            {
                                                try
                                                {
                                                    fileWriter.WriteMessage(msg);

                                                    iExportedMailCount++;
                                                }
                                                catch (Exception ex)
                                                {
                                                    string err = string.Format("{0} exception caught", ex);
                                                    Log.WriteErrorLog(" " + err + " in VC.Thread163");
                                                    // After a write failure the shared writer is
                                                    // disposed; it is used by every non-D file.
                                                    if (fileWriter != null)
                                                        fileWriter.Dispose();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread165");

                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            iFileCount++;
                                            continue;
                                        }

                                        #endregion

                                        // Stores the running count for this file.
                                        TotExportedCountList[iFileCount] = iExportedMailCount;
                                        if (StopFlag == true)
                                        {
                                            break;
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread166");
                                    }

                                    // Shared read with retry, ending on a null message or when the
                                    // known total is reached.
                                    bool ErrorFlag = true;
                                    while (ErrorFlag == true)
                                    {
                                        try
                                        {
                                            msg = reader.ReadNextMessage();
                                            msg.BodyEncoding = Encoding.UTF8;
                                            ErrorFlag = false;
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread167");

                                            if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                            {
                                                msg = null;
                                                break;
                                            }
                                        }
                                    }
                                    if (iTotalMailCount != 0)
                                    {
                                        IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                    }

                                    BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                    BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                    BeginInvokeOnMainThread(() => UpdateExportStatus());

                                }
                                #endregion
                                // Releases the reader and stream, then records this file's status.
                                reader.Dispose();
                                fileStream.Close();
                                if (StopFlag == true)
                                {
                                    ExportedStatusList[iFileCount] = "Aborted";
                                }
                                else
                                {
                                    ExportedStatusList[iFileCount] = "Complete"; ;
                                }

                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                                BeginInvokeOnMainThread(() => UpdateProgressBar());
                                iFileCount++;
                                Log.WriteLog("Path : " + mboxFile);
                                if (iTotalMailCount == 0)
                                {
                                    Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                                }
                                else
                                {
                                    Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                                }
                                Log.WriteLog("\n");
                                #region try catch mb writer

                                // The per-file mailbox stream and writer are released after every
                                // file and reset to null, so the next file starts without them.
                                try
                                {
                                    if (mboxFileStream != null)
                                    {
                                        mboxFileStream.Close();
                                        mboxFileStream = null;
                                    }
                                    if (MboxWriter != null)
                                    {
                                        MboxWriter.Dispose();
                                        MboxWriter = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread168");
                                    if (MboxWriter != null)
                                        MboxWriter.Dispose();
                                    continue;
                                }

                                #endregion
                            }


                            // Logs strDestFilePath, which by now holds the top-level .sbd folder
                            // when it was created.
                            Log.WriteLog("Destination Path : " + strDestFilePath);
                            Log.WriteLog("\n");
                            // Completion callbacks are queued before the shared writer and its
                            // stream are released below.
                            BeginInvokeOnMainThread(() => HideFirstProgressBar());
                            BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                            BeginInvokeOnMainThread(() => OnExportComplete());

                            try
                            {
                                // Releases the shared top-level mbox after every file has been
                                // written.
                                if (destMBOXfileStream != null)
                                {
                                    destMBOXfileStream.Close();
                                    destMBOXfileStream = null;
                                }
                                if (fileWriter != null)
                                {
                                    fileWriter.Dispose();
                                    fileWriter = null;
                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread169");
                                if (fileWriter != null)
                                    fileWriter.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            string err = string.Format("{0} exception caught", ex);
                            // An exception in the file loop is logged and ends the branch without
                            // queuing completion.
                            Log.WriteErrorLog(" " + err + " in VC.Thread170");
                        }


                    }
                    catch (Exception ex)
                    {
                        string err = string.Format("{0} exception caught", ex);
                        Log.WriteErrorLog(" " + err + " in VC.Thread171");
                    }
                    #endregion
                }


                // Branch 9 uploads the messages to an IMAP server into folders named from the
                // run's timestamp and each file's relative path. A login failure is shown with an
                // alert chosen from the exception text and returns to the previous screen.
                if (iExportType == 9)
                {
                    #region Save as IMAP
                    try
                    {
                        try
                        {
                            // The client is created only when there is at least one input file.
                            if (inputListFin.Count > 0)
                            {
                                // A non-numeric IMAPPort makes int.Parse throw, which is handled
                                // by the outer catch with the same alerts as a connection failure.
                                int iIMAPPort = int.Parse(IMAPPort);

                                try
                                {
                                    // Connects with host, port, account and password; Timeout is
                                    // set to 40000 and SecurityOptions to Auto.
                                    imapClient = new Aspose.Email.Clients.Imap.ImapClient(IMAPHost, iIMAPPort, IMAPEmail, IMAPPass);
                                    imapClient.Timeout = 40000;
                                    imapClient.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread172");

                                    // The alert is chosen from the exception text: "Invalid
                                    // Credentials" gives the login alert, "TimeoutException" the
                                    // timeout alert, anything else the general alert.
                                    if (err.IndexOf("Invalid Credentials", StringComparison.CurrentCulture) != -1)
                                    {
                                        BeginInvokeOnMainThread(() => IMAPLoginAlert());
                                    }
                                    else if (err.IndexOf("TimeoutException", StringComparison.CurrentCulture) != -1)
                                    {
                                        BeginInvokeOnMainThread(() => IMAPTimeOutAlert());
                                    }
                                    else
                                    {
                                        BeginInvokeOnMainThread(() => IMAPAlert());
                                    }

                                    // The UI is put back before returning: progress hidden,
                                    // buttons restored and BackButtonClick queued.
                                    BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                    BeginInvokeOnMainThread(() => ShowXButton());
                                    BeginInvokeOnMainThread(() => EnableTab4BackButton());

            
                                    BeginInvokeOnMainThread(() => BackButtonClick(null));

                                    // Returning here skips the remaining export and the final log
                                    // lines.
                                    return;
                                }


                                // A null client after construction is handled like a failed login,
                                // by going back without an alert.
                                if (imapClient == null)
                                {
                                    Log.WriteErrorLog("imapclient is null in VC.Thread173");

                                    BeginInvokeOnMainThread(() => BackButtonClick(null));

                                    return;
                                }



                            }
                        }
                        catch (Exception ex)
                        {
                            // Same alert choice and UI reset as the inner catch, for failures
                            // outside the client constructor such as port parsing.
                            string err = string.Format("{0} exception caught", ex);
                            Log.WriteErrorLog(" " + err + " in VC.Thread174");


                            if (err.IndexOf("Invalid Credentials", StringComparison.CurrentCulture) != -1)
                            {
                                BeginInvokeOnMainThread(() => IMAPLoginAlert());
                            }
                            else if (err.IndexOf("TimeoutException", StringComparison.CurrentCulture) != -1)
                            {
                                BeginInvokeOnMainThread(() => IMAPTimeOutAlert());
                            }
                            else
                            {
                                BeginInvokeOnMainThread(() => IMAPAlert());
                            }

                            BeginInvokeOnMainThread(() => HideFirstProgressBar());
                            BeginInvokeOnMainThread(() => ShowXButton());
                            BeginInvokeOnMainThread(() => EnableTab4BackButton());

                        
                            BeginInvokeOnMainThread(() => BackButtonClick(null));


                            return;
                        }

                        string destFullPath = "";
                        DateTime dt = DateTime.Now;
                        // One timestamp names the whole upload, in the culture-dependent format at
                        // index 15.
                        string strTimeTemp = dt.GetDateTimeFormats()[15];
                        // IMAPDestPath stores the timestamp for use outside this method.
                        IMAPDestPath = strTimeTemp;

                        foreach (string mboxFile in inputListFin)
                        {
                            // SkipFile is cleared for every file and checked before each message;
                            // when it is set, the rest of the file is skipped and the file is
                            // marked Aborted.
                            SkipFile = false;
                            if(StopFlag == true)
                            {
                                break;
                            }

                            IntermediateProgress = 0;
                            string strFileName = "";
                            string strExtension = " ";

                            #region file name

                            try
                            {
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(mboxFile);
                                strFileName = fInfo.Name;
                                strExtension = fInfo.Extension;

                                if (fInfo.Length <= 0)
                                {
                                    TotMailCountList.Insert(iFileCount, 0);
                                    TotExportedCountList.Insert(iFileCount, 0);
                                    ExportedStatusList.Insert(iFileCount, "Skipped");
                                    iFileCount++;
                                    iFileCountForDisplay++;
                                    continue;
                                }

                                // Here strExtension is the full file name with its extension, for
                                // example Inbox.mbox.
                                strExtension = strFileName;

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread175");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            #endregion

                            #region Select Folder

                            string label = "";

                            string RootFolderTemp = "";

                            try
                            {
                                label = inputListTab2[iFileCount];
                                label = label.Substring(0, 1);
                                if (label == "D")
                                {
                                    RootFolderTemp = RootFolder[iFileCount];
                                    int RootIndex = mboxFile.IndexOf(RootFolderTemp, StringComparison.CurrentCulture);
                                    if (RootIndex != -1)
                                    {
                                        // D-labelled files keep their path relative to the root,
                                        // file name included: Work/Inbox.mbox.
                                        RootFolderTemp = mboxFile.Remove(RootIndex, RootFolderTemp.Length + 1);
                                    }
                                }
                                else
                                {
                                    // Other files use just their file name as the folder name.
                                    RootFolderTemp = strExtension;
                                }

                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread76");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            #endregion

                        

                            // Target folder on the server: <fixed prefix><time>/<RootFolderTemp>,
                            // for example <prefix><time>/Work/Inbox.mbox.
                            if (RootFolderTemp.Length > 0)
                            {
                                destFullPath = "SyriRa_" + strTimeTemp + "/" + RootFolderTemp;
                            }
                            else
                            {
                                // With no folder name the timestamp alone is used, without the
                                // prefix.
                                destFullPath = strTimeTemp;
                            }
                        
                            // CreateIMAPFolder is called before the file is opened, and its
                            // outcome is not checked here.
                            CreateIMAPFolder(destFullPath, imapClient);

                            System.IO.FileStream fileStream = null;
                            Aspose.Email.Storage.Mbox.MboxrdStorageReader reader = null;
                            Aspose.Email.MailMessage msg = null;
                            try
                            {
                                // Opens the source read-only and starts the counting thread.
                                fileStream = new System.IO.FileStream(mboxFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                reader = new Aspose.Email.Storage.Mbox.MboxrdStorageReader(fileStream, false);

                                iExportedMailCount = 0;
                                iTotalMailCount = 0;

                                System.Threading.Thread GetTotalMailCountThread;
                                GetTotalMailCountThread = new System.Threading.Thread(() => GetTotalMailsCount());
                                GetTotalMailCountThread.Start();
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread177");
                                TotMailCountList.Insert(iFileCount, 0);
                                TotExportedCountList.Insert(iFileCount, 0);
                                ExportedStatusList.Insert(iFileCount, "Skipped");
                                iFileCount++;
                                iFileCountForDisplay++;
                                continue;
                            }

                            try
                            {
                                // iFileCountForDisplay is raised before this file's status rows
                                // are inserted.
                                iFileCountForDisplay++;
                                TotMailCountList.Insert(iFileCount, iTotalMailCount);
                                ExportedStatusList.Insert(iFileCount, "InProgress");
                                TotExportedCountList.Insert(iFileCount, 0);
                                if (iTotalMailCount <= 0)
                                {
                                    IntermediateProgressValue = 0;
                                }
                                else
                                {
                                    IntermediateProgressValue = ProgressValue/iTotalMailCount;
                                }
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread178");
                                iFileCount++;
                                continue;
                            }

                            try
                            {
                                // Reads the first message; a failure drops the file.
                                msg = reader.ReadNextMessage();
                                msg.BodyEncoding = Encoding.UTF8;
                            }
                            catch (Exception ex)
                            {
                                string err = string.Format("{0} exception caught", ex);
                                Log.WriteErrorLog(" " + err + " in VC.Thread179");
                                reader.Dispose();
                                fileStream.Close();
                                iFileCount++;
                                continue;
                            }

                            int index = 0;

                            while (msg != null)
                            {
                                try
                                {
                                    // Per-file cap of 25 messages when strProductType is "1".
                                    if (strProductType == "1")
                                    {
                                        if (iExportedMailCount >= 25)
                                        {
                                            break;
                                        }
                                    }

                                    // StopFlag and SkipFile are checked before each upload, so a
                                    // request takes effect before the next message is sent.
                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                    if(SkipFile == true)
                                    {
                                        break;
                                    }

                            
                                    index++;
                                    #region function

                                    try
                                    {
                                        bool CanAppend = false;

                                        try
                                        {
                                            // The message is serialized as EML into memory only to
                                            // measure its size.
                                            System.IO.MemoryStream FileLength = new System.IO.MemoryStream();
                                            msg.Save(FileLength, Aspose.Email.SaveOptions.DefaultEml);
                                            // Only messages whose EML form is smaller than
                                            // 26214400 bytes are appended; larger ones are skipped
                                            // and not counted.
                                            if(FileLength.Length < 26214400)
                                            {
                                                CanAppend = true;
                                            }
                                            try
                                            {
                                                if (FileLength != null)
                                                    FileLength.Dispose();
                                            }
                                            catch (Exception ex)
                                            {
                                                string err = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + err + " in VC.Thread17901");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string err = string.Format("{0} exception caught", ex);
                                            Log.WriteErrorLog(" " + err + " in VC.Thread180");
                                        }

                                        // Retries the upload of one message until it succeeds, the
                                        // message is not appendable, or the user chooses to give
                                        // up.
                                        while (true)
                                        {
                                            try
                                            {
                                                if (CanAppend)
                                                {
                                                    // Appends the message to the folder prepared for
                                                    // this file; the counter is raised only after the
                                                    // call returns.
                                                    imapClient.AppendMessages(destFullPath, msg);
                                                    iExportedMailCount++;
                                                }
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                string err = string.Format("{0} exception caught", ex);
                                                Log.WriteErrorLog(" " + err + " in VC.Thread181");

                                                // The flag is set to 2 before the alert is queued;
                                                // this thread then spins until
                                                // IMAPAppendAlertReturnFlag is no longer 2.
                                                IMAPAppendAlertReturnFlag = 2;
                                                BeginInvokeOnMainThread(() => IMAPAppendAlert());
                                                do
                                                {
                                                } while (IMAPAppendAlertReturnFlag == 2);

                                                // A reply of 1 abandons this message; any other
                                                // value retries the upload.
                                                if (IMAPAppendAlertReturnFlag == 1)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread182");

                                        // An exception outside the upload loop skips the message:
                                        // the next one is read and the loop continues.
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        continue;
                                    }



                                    // Stores the running count of uploaded messages for this file.
                                    TotExportedCountList[iFileCount] = iExportedMailCount;

                                    #endregion
                                    if (StopFlag == true)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string err = string.Format("{0} exception caught", ex);
                                    Log.WriteErrorLog(" " + err + " in VC.Thread183");
                                }

                                // Shared read with retry, ending on a null message or when the
                                // known total is reached.
                                bool ErrorFlag = true;
                                while (ErrorFlag == true)
                                {
                                    try
                                    {
                                        msg = reader.ReadNextMessage();
                                        msg.BodyEncoding = Encoding.UTF8;
                                        ErrorFlag = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = string.Format("{0} exception caught", ex);
                                        Log.WriteErrorLog(" " + err + " in VC.Thread184");

                                        if (msg == null || iTotalMailCount - iExportedMailCount <= 0)
                                        {
                                            msg = null;
                                            break;
                                        }
                                    }
                                }

                                if (iTotalMailCount != 0)
                                {
                                    IntermediateProgressValue = ProgressValue / iTotalMailCount;
                                }

                                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                                BeginInvokeOnMainThread(() => UpdateIntermediateProgressBar());
                                BeginInvokeOnMainThread(() => UpdateExportStatus());
                            }

                            // Releases this file's reader and stream; the IMAP connection stays
                            // open for the next file.
                            reader.Dispose();
                            fileStream.Close();
                            // A stopped run and a skipped file are both recorded as Aborted.
                            if (StopFlag == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else if (SkipFile == true)
                            {
                                ExportedStatusList[iFileCount] = "Aborted";
                            }
                            else
                            {
                                ExportedStatusList[iFileCount] = "Complete"; ;
                            }

                            BeginInvokeOnMainThread(() => UpdateExportStatus());
                            BeginInvokeOnMainThread(() => UpdateProgressBar());
                            iFileCount++;
                            Log.WriteLog("Path : " + mboxFile);
                            if (iTotalMailCount == 0)
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString());
                            }
                            else
                            {
                                Log.WriteLog("Total Messages Converted : " + iExportedMailCount.ToString() + "/" + iTotalMailCount.ToString());
                            }
                            Log.WriteLog("\n");



                        }

                        // Logs the server-side destination as the timestamp folder.
                        Log.WriteLog("Destination Path :  IMAP Server/" + strTimeTemp);
                        Log.WriteLog("\n");
                        #region Complete


                        BeginInvokeOnMainThread(() => HideFirstProgressBar());
                        BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                        BeginInvokeOnMainThread(() => OnExportComplete());

                        // The connection is closed only after every file has been uploaded and
                        // completion queued.
                        imapClient.Dispose();

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        string err = string.Format("{0} exception caught", ex);
                        // An exception that escapes the branch is logged; the connection is not
                        // disposed on that path.
                        Log.WriteErrorLog(" " + err + " in VC.Thread185");
                    }

                    #endregion
                }
               

                // The closing log line depends only on StopFlag, so a run whose branches only
                // logged errors still reports completion.
                if (StopFlag == true)
                {
                    Log.WriteLog("Conversion aborted.");
                }
                else
                {
                    Log.WriteLog("Conversion completed successfully");
                }
                Log.WriteLog("----------------------------------------------");
            }
            catch (Exception ex)
            {             
                // Last resort: anything escaping the branches still queues the completion
                // callbacks before the error is logged.
                BeginInvokeOnMainThread(() => HideFirstProgressBar());
                BeginInvokeOnMainThread(() => UpdateExportStatusOnComplete());
                BeginInvokeOnMainThread(() => OnExportComplete());

                string err = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + err + " in VC.Thread149");

            }
        }
    }
}
