// Replacement for Aspose.Email's ImapClient (Aspose is paid, not used here), handing on to MailKit:
// it connects and logs in when it is made; folder paths use '/' between levels.
using System;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients
{
    public static class SecurityOptions
    {
        public const SecureSocketOptions Auto = SecureSocketOptions.Auto;
    }
}

namespace Aspose.Email.Clients.Imap
{
    public class ImapClient : IDisposable
    {
        readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        public ImapClient(string host, int port, string username, string password)
        {
            client.Connect(host, port, SecurityOptions);
            try
            {
                client.Authenticate(username, password);
            }
            catch (AuthenticationException ex)
            {
                client.Disconnect(true);
                throw new AuthenticationException("Invalid Credentials: " + ex.Message, ex);
            }
        }

        public int Timeout
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        public SecureSocketOptions SecurityOptions { get; set; } = Aspose.Email.Clients.SecurityOptions.Auto;

        public bool ExistFolder(string path)
        {
            try
            {
                GetFolder(path);
                return true;
            }
            catch (FolderNotFoundException)
            {
                return false;
            }
        }

        public void CreateFolder(string path)
        {
            int index = path.LastIndexOf('/');
            IMailFolder parent = index == -1 ? client.GetFolder(client.PersonalNamespaces[0]) : GetFolder(path.Substring(0, index));
            parent.Create(path.Substring(index + 1), true);
        }

        public void AppendMessages(string path, MailMessage message)
        {
            GetFolder(path).Append(new AppendRequest(message.Message));
        }

        IMailFolder GetFolder(string path)
        {
            IMailFolder folder = client.GetFolder(client.PersonalNamespaces[0]);
            foreach (string name in path.Split('/'))
            {
                folder = folder.GetSubfolder(name);
            }
            return folder;
        }

        public void Dispose()
        {
            if (client.IsConnected)
            {
                client.Disconnect(true);
            }
            client.Dispose();
        }
    }
}
