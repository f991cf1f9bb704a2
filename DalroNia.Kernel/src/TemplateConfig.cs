using System;
using System.Collections;
using System.Xml.Serialization;
using System.Web.Caching;

using DalroNia.Provider;
using DalroNia.Kernel.Entity;


namespace DalroNia.Kernel
{
    [Serializable()]
    [XmlRoot("TemplateConfig")]
    public class TemplateConfig
	{
        private const string filename = "TemplateConfig";

		/// <summary>
		/// List of templates
		/// </summary>
		private TemplateCollection template;

        static private string path=Fetch.MapPath("~/Support/Configuration/" + filename + ".config");

        /// <summary>
        /// True while the configuration file is deserialised: the Template objects made then do not read the request
        /// </summary>
        [ThreadStatic]
        internal static bool Loading;

        /// <summary>
        /// Cached instance loaded from the configuration file.
        /// </summary>
        public static TemplateConfig Instance
        {            
            get 
            { 
                if (CacheProvider.Get("Configuration_TemplateConfig_Cached") == null)
                {
                    Loading = true;
                    try { CacheProvider.Set("Configuration_TemplateConfig_Cached", Serializer.LoadFromXml(typeof(TemplateConfig), path), new CacheDependency(path)); }
                    finally { Loading = false; }
                }
                
                return (TemplateConfig)CacheProvider.Get("Configuration_TemplateConfig_Cached");
            }
        }

        /// <summary>
        /// save config to the configuration file
        /// </summary>
		public void Save()
		{
            Serializer.SaveToXml(this, path);
		}

        /// <summary>
        /// load config from external file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Template LoadTemplate(string filename)
		{
            return (Template)Serializer.LoadFromXml(typeof(Template), filename);
		}

        /// <summary>
        /// get template by identifier
        /// </summary>
        /// <returns></returns>
        public static Template GetTemplate(string id)
        {
            foreach (Template template in Instance.Templates)
                if (template.Identifier.ToLower() == id.ToLower())
                    return template;
            return null;
        }

		/// <summary>
		/// List of templates
		/// </summary>
		public TemplateCollection Templates
        {
            set
            {
                this.template = value;
            }
            get
            {
				return this.template;
            }
		}
	}

	/// <summary>
	/// Provides a strongly typed collection of <see cref="Template"/> objects.
	/// </summary>
    [Serializable()]
    public class TemplateCollection : CollectionBase
	{
		/// <summary>
		/// Adds an object to the end of the <see cref="TemplateCollection"/>.
		/// </summary>
        public virtual void Add(Template p)
		{
			this.InnerList.Add(p);
		}

		/// <summary>
		/// Removes an object from the <see cref="TemplateCollection"/>.
		/// </summary>
        public virtual void Remove(Template p)
		{
			this.InnerList.Remove(p);
		}

		/// <summary>
		/// Removes the object at the specified index of the <see cref="TemplateCollection"/>.
		/// </summary>
        public virtual void Remove(int index)
		{
			this.InnerList.RemoveAt(index);
		}

		/// <summary>
		/// Removes all objects from the <see cref="TemplateCollection"/>.
		/// </summary>
		public void Clear()
		{
		    this.InnerList.Clear();
		}

		/// <summary>
		/// Gets or sets an object at the specified indexed location 
		/// in the <see cref="TemplateCollection"/>. 
		/// </summary>
        public Template this[int index]
		{
			get
			{
                return (Template)this.InnerList[index];
			}
			set
			{
				this.InnerList[index] = value;
			}
		}
	}
}
