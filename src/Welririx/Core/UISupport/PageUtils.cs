using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Welririx.Core.UISupport
{
    /// <summary>
    /// A page of an applet and the business objects it shows, by search key and moniker.
    /// </summary>
    public class BusObjPageItem
    {
        private Dictionary<string, string> _businessObjects = new Dictionary<string, string>();

        public string PageName { get; set; }

        public Dictionary<string, string> BusinessObjects { get { return _businessObjects; } }
    }

    /// <summary>
    /// The pages of an applet.
    /// </summary>
    public class BusObjPageCollection : List<BusObjPageItem>
    {
    }

    /// <summary>
    /// Reads the applet page content of the data file App_Data/AppletPages.xml:
    /// &lt;applet moniker&gt;&lt;page name&gt;&lt;businessObject key moniker/&gt;.
    /// </summary>
    public static class PageUtils
    {
        public static Result LoadPageContentForApplet(string appletMoniker, out BusObjPageCollection pages)
        {
            pages = new BusObjPageCollection();
            XmlDocument data = null;
            Result oResult = XmlUtils.LoadXMLDomFromFile(Path.Combine(ServerApplication.Path, "App_Data/AppletPages.xml"), ref data);
            if (oResult.IsSuccess)
            {
                foreach (XmlElement applet in data.SelectNodes("/applets/applet"))
                {
                    if (applet.GetAttribute("moniker") != appletMoniker) continue;
                    foreach (XmlElement page in applet.SelectNodes("page"))
                    {
                        BusObjPageItem item = new BusObjPageItem();
                        item.PageName = page.GetAttribute("name");
                        foreach (XmlElement businessObject in page.SelectNodes("businessObject"))
                        {
                            item.BusinessObjects[businessObject.GetAttribute("key")] = businessObject.GetAttribute("moniker");
                        }
                        pages.Add(item);
                    }
                }
            }
            return oResult;
        }
    }
}
