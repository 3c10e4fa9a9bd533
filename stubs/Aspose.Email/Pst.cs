// Plain stand-in for Aspose.Email's PersonalStorage. This is NOT the Outlook PST format: no served
// package writes PST and writing it would outgrow all its callers. The file is a text file: the
// store's display name, then each added message as its folder path line and the message as EML,
// appended to the file at once, so the file holds what was added and grows as it is written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class FolderInfo
    {
        readonly string path;
        readonly string name;
        readonly List<FolderInfo> subFolders = new List<FolderInfo>();

        internal FolderInfo(string path, string name, string folderPath)
        {
            this.path = path;
            this.name = name;
            FolderPath = folderPath;
        }

        internal string FolderPath { get; }

        public FolderInfo AddSubFolder(string name)
        {
            FolderInfo folder = new FolderInfo(path, name, FolderPath + "/" + name);
            subFolders.Add(folder);
            return folder;
        }

        public FolderInfo GetSubFolder(string name, bool ignoreCase)
        {
            foreach (FolderInfo folder in subFolders)
            {
                if (string.Equals(folder.name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    return folder;
                }
            }
            return null;
        }

        public void AddMessage(MapiMessage message)
        {
            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                byte[] folderLine = Encoding.UTF8.GetBytes("Folder: " + FolderPath + "\n");
                stream.Write(folderLine, 0, folderLine.Length);
                message.Message.Message.WriteTo(stream);
                stream.WriteByte((byte)'\n');
            }
        }

        public void ChangeDisplayName(string displayName)
        {
            File.AppendAllText(path, "Display Name: " + displayName + "\n");
        }
    }

    public class PersonalStorage : IDisposable
    {
        PersonalStorage(string path)
        {
            Store = new FolderInfo(path, "", "");
            RootFolder = new FolderInfo(path, "", "");
        }

        public FolderInfo Store { get; }

        public FolderInfo RootFolder { get; }

        // Makes the file, not its folder.
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            File.Create(path).Close();
            return new PersonalStorage(path);
        }

        public void Dispose()
        {
        }
    }
}
