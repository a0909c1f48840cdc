/*
 * Stand-in for the Redemption mail library: a session opens a message file, the exporter sets its
 * recipients, sent date and attachments, and Save writes them back into the file as headers and
 * attachment parts. Only the members the exporter calls are here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Redemption
{
    public interface IRDOSession
    {
        RDOMail GetMessageFromMsgFile(string fileName, bool create);
    }

    public class RDOSessionClass : IRDOSession
    {
        public RDOMail GetMessageFromMsgFile(string fileName, bool create)
        {
            if (!create && !File.Exists(fileName))
                throw new FileNotFoundException("No message file", fileName);
            return new RDOMail(fileName);
        }
    }

    public class RDOMail
    {
        private readonly string _fileName;

        internal RDOMail(string fileName)
        {
            _fileName = fileName;
        }

        public string To { get; set; }
        public DateTime SentOn { get; set; }
        public RDOAttachments Attachments { get; } = new RDOAttachments();

        /// <summary>Puts To and Date before the message and appends each attachment as a base64 part.</summary>
        public void Save()
        {
            string body = File.Exists(_fileName) ? File.ReadAllText(_fileName) : string.Empty;
            var text = new StringBuilder();
            text.AppendLine("To: " + To);
            text.AppendLine("Date: " + SentOn.ToString("r"));
            text.AppendLine();
            text.Append(body);
            foreach (var attachment in Attachments.Items)
            {
                text.AppendLine();
                text.AppendLine("--attachment: " + attachment.Value);
                text.AppendLine(Convert.ToBase64String(File.ReadAllBytes(attachment.Key)));
            }
            File.WriteAllText(_fileName, text.ToString());
        }
    }

    public class RDOAttachments
    {
        internal List<KeyValuePair<string, string>> Items { get; } = new List<KeyValuePair<string, string>>();

        public void Add(string source, object type, object position, object displayName)
        {
            Items.Add(new KeyValuePair<string, string>(source, (displayName ?? Path.GetFileName(source)).ToString()));
        }
    }
}
