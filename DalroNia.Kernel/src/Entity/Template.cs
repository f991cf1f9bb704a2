/*
 * Picks the request's template from the templateid query value, then the TemplateIdentifier
 * cookie, then the default setting, and writes the choice back to the cookie. Vars reads that
 * template's Variables.xml into a name-to-value table, cached until the file changes.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Web.Caching;

using DalroNia.Provider;


namespace DalroNia.Kernel.Entity
{
	[Serializable()]
	public class Template
	{
		public string	Identifier="";
		public string	Name="";
		public string	Description="";
		public string	Copyright="";
		public string	CreateTime=DateTime.Now.ToString("u");
		public string	Thumbnail="";

		public Template()
		{
            // Config deserialisation creates Template objects through this constructor; returning
            // here keeps it from reading the request or writing cookies, and the serializer fills
            // the fields.
            if (TemplateConfig.Loading)
                return;
            string templateid = Fetch.Get("templateid");
            if (templateid == "")
            {
                System.Web.HttpCookie cookie = CookieProvider.Get("TemplateIdentifier");
                // The cookie value later forms part of a file path in Vars, so it must be one
                // folder name: ".." or "a/b" is replaced by the default.
                if (cookie == null || !IsFolderName(cookie.Value))
                {
                    Identifier = Settings.Style.DefaultTemplate;
                    SetCookie();
                }
                else
                    Identifier = cookie.Value;
            }
            else
            {
                // The lookup is case-insensitive, and an unknown id falls back to the default.
                Template config = TemplateConfig.GetTemplate(templateid);
                if (config == null)
                    Identifier = Settings.Style.DefaultTemplate;
                else
                    Identifier = templateid;
                SetCookie();
            }
		}

        private static bool IsFolderName(string name)
        {
            return !String.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private void SetCookie()
        {
            System.Web.HttpCookie cookie = CookieProvider.Set("TemplateIdentifier");
            cookie.Value = this.Identifier;
            cookie.Expires = DateTime.Now.AddYears(10);
            CookieProvider.Save(cookie);
        }

        public Hashtable Vars()
        {
            string key = "Template_Vars_" + Identifier + "_Cached";
            object value = CacheProvider.Get(key);
            if (value == null)
            {
                Hashtable htbl = new Hashtable();
                string filename = Fetch.MapPath("~/Templates/" + Identifier + "/Variables.xml");
                
                // A missing file is not cached, so it is checked again on the next call.
                if (!File.Exists(filename))
                    return htbl;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filename);

                foreach (XmlElement ele in doc.DocumentElement.ChildNodes)
                {
                    string varname = ele.SelectSingleNode("Name").InnerText;
                    string varvalue = ele.SelectSingleNode("Value").InnerText;
                    // When a name repeats, the first value is kept.
                    if (htbl.Contains(varname))
                        continue;
                    htbl.Add(varname, varvalue);
                }

                // The file dependency drops the cached table when Variables.xml changes.
                CacheProvider.Set(key, htbl, new CacheDependency(filename));
                return htbl;
            }

            return value as Hashtable;
        }
    }
}
