using System;
using System.Collections.Generic;
using System.Configuration;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// A business object of the application.
    /// </summary>
    public interface IComponent
    {
        /// <summary>
        /// The user the component works for.
        /// </summary>
        User UserInfo { get; }
    }

    /// <summary>
    /// The base of the application's business objects: a key and the user it works for.
    /// </summary>
    public class Component : IComponent
    {
        public virtual object PrimaryKey { get; set; }

        public virtual User UserInfo { get; set; }
    }

    /// <summary>
    /// Stand-in for the signed-in user of the application, whose sign-in is not part of the report viewer.
    /// Its granted access ids come from the appSetting "Welririx.AccessIds" (comma separated) and its
    /// database provider from the connection string "Welririx".
    /// </summary>
    public class User : Component
    {
        public override User UserInfo
        {
            get { return this; }
            set { }
        }

        /// <summary>
        /// True when the access id is among the user's granted ids.
        /// </summary>
        public bool HasAccess(int accessId)
        {
            string granted = ConfigurationManager.AppSettings["Welririx.AccessIds"] ?? string.Empty;
            return new List<string>(granted.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)).Contains(accessId.ToString());
        }

        /// <summary>
        /// The provider of the user's database.
        /// </summary>
        public CDBProvider GetProvider()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Welririx"];
            return new CDBProvider(settings == null ? string.Empty : settings.ConnectionString);
        }
    }
}
