/*
 * Renders an HTML fragment of the board structure read from a file, keeping it in the cache until
 * the file changes. ToString and Render both go through the same lookup and the same optional
 * removal of child lists.
 */
using System;
using System.Web.Caching;
using System.Text.RegularExpressions;
using System.Web.UI;
using DalroNia.Provider;

namespace DalroNia.Kernel
{
	public class BoardStruct : Control
	{
		private bool _hideChildBoard;
		public bool HideChildBoard
		{
			get
			{
				return this._hideChildBoard;
			}
			set
			{
				this._hideChildBoard = value;
			}
		}
		public override string ToString()
		{
			return getBoardContent();
		}
		private string getBoardContent()
		{
			string structContent = "";
			object content = CacheProvider.Get(CacheKey.BoardStruct);
			if (content == null)
			{
				string pathname = Fetch.MapPath("../boardstruct.htm");
				structContent = Text.Read(pathname);
				// On a cache miss the file is read and cached with a CacheDependency on its path,
				// so editing the file evicts the cached copy.
				CacheProvider.Set(CacheKey.BoardStruct, structContent, new CacheDependency(pathname));
			}
			else
			{
				structContent = (string)content;
			}
			// The pattern removes each newline that is followed by "<ul id=", a run of characters
			// with no lowercase "u", and then "ul>".
			if (_hideChildBoard)
				return Regex.Replace(structContent, "\n<ul id=\"[^u]+ul>", "", RegexOptions.IgnoreCase);
			return structContent;
		}
		protected override void Render(HtmlTextWriter output)
		{
			output.Write(getBoardContent());
		}
	}
}
