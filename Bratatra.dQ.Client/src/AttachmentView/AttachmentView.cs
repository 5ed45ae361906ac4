/*
 * Builds HTML table rows, one per attachment, showing each attachment's name and its size rounded
 * down to whole KB or MB. A caller creates the view through the static factory and calls render.
 * The caller supplies the surrounding table markup, because only tr elements are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bratatra.dQ.DataContracts;
using System.Web;

namespace Bratatra.dQ.Client.AttachmentView
{
    class AttachmentView : IView
    {
        public static AttachmentView createAttachmentViewWithAttachments(List<AttachmentDescription> attachments)
        {
            return new AttachmentView(attachments);
        }

        private AttachmentView(List<AttachmentDescription> attachments)
        {
            _attachmentDescriptions = attachments;
        }

        List<AttachmentDescription> _attachmentDescriptions;

        public string render()
        {
            StringBuilder rows = new StringBuilder();

            foreach (AttachmentDescription attachment in _attachmentDescriptions)
            {
                rows.Append("<tr>");
                // A null, empty or whitespace-only name is replaced by a resource text. Both cells
                // are HTML-encoded, so markup characters in a name appear as text.
                rows.AppendFormat("<td width=314>{0}</td>", HttpUtility.HtmlEncode(string.IsNullOrWhiteSpace(attachment.Name) ? Properties.Resources.AttachmentEmptyFileName : attachment.Name));
                rows.AppendFormat("<td width=205>{0}</td>", HttpUtility.HtmlEncode(formatFileSize(attachment.Size)));
                rows.Append("</tr>");
            }

            return rows.ToString();
        }

        private static string formatFileSize(uint filesize)
        {
            string result = String.Empty;

            // Integer division truncates, so anything under 1048576 bytes is shown in KB. For
            // example, 1048575 bytes gives "1023 KB", 500 bytes gives "0 KB" and 3000000 bytes
            // gives "2 MB".
            if (filesize / 1048576 == 0)
            {
                result = String.Format("{0} KB", (int)(filesize / 1024));
            }
            else
            {
                result = String.Format("{0} MB", (int)(filesize / 1048576));
            }

            return result;
        }
    }
}
