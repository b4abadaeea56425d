using System;
using System.IO;
using System.Xml;
using Welririx.Core.Business;

namespace Welririx.Core.Attachments
{
    /// <summary>
    /// A document filed in an attachment catalog.
    /// </summary>
    public interface IAttachment
    {
        int AttachmentKey { set; }
        Result Load();
        IAttachmentsCatalog Catalog { get; }
        string AttachmentID { get; }
    }

    /// <summary>
    /// A catalog of attachments and the URI path under which its files are served.
    /// </summary>
    public interface IAttachmentsCatalog
    {
        string CatalogID { get; }
        string URIPath { get; }
    }

    /// <summary>
    /// An attachment read by its key from the data file App_Data/Attachments.xml:
    /// &lt;catalog id uriPath/&gt; and &lt;attachment key id catalog/&gt; elements.
    /// </summary>
    public class Attachment : Component, IAttachment, IAttachmentsCatalog
    {
        private int _key;

        public int AttachmentKey { set { _key = value; } }

        public IAttachmentsCatalog Catalog { get { return this; } }

        public string AttachmentID { get; private set; }

        public string CatalogID { get; private set; }

        public string URIPath { get; private set; }

        /// <summary>
        /// Reads the attachment's id and its catalog; NoDataFound when the key is not filed.
        /// </summary>
        public Result Load()
        {
            XmlDocument data = null;
            Result oResult = XmlUtils.LoadXMLDomFromFile(Path.Combine(ServerApplication.Path, "App_Data/Attachments.xml"), ref data);
            if (oResult.IsSuccess)
            {
                XmlElement attachment = (XmlElement)data.SelectSingleNode(string.Format("//attachment[@key='{0}']", _key));
                if (attachment == null)
                {
                    return Result.NoDataFound;
                }
                AttachmentID = attachment.GetAttribute("id");
                CatalogID = attachment.GetAttribute("catalog");
                XmlElement catalog = (XmlElement)data.SelectSingleNode(string.Format("//catalog[@id='{0}']", CatalogID));
                URIPath = catalog == null ? string.Empty : catalog.GetAttribute("uriPath");
            }
            return oResult;
        }
    }
}
