/*
 * These helpers support URL rewriting. SetQueryString appends the incoming query string to a
 * target URL, splits the result into path and query, and rewrites the request to them.
 * ConvertVirtualPath expands a leading "~" into the application's virtual root.
 */
using System;
using System.Web;

namespace URLRewriter
{
	/// <summary>
	/// Common Utility methods used by the rewriter
	/// </summary>
	internal class Utils
	{
        public Utils()
		{
		}

		internal static void SetQueryString(HttpContext context, string url)
		{
			string newPath, filePath;
			// This overload is for callers that need neither the new path nor the physical file
			// path.
			SetQueryString(context, url, out newPath, out filePath);
		}

		internal static void SetQueryString(HttpContext context, string url, out string newPath, out string filePath)
		{
			// Request parameters go after the target's own: target "/show.aspx?id=3" with request
			// "?page=2" gives newPath "/show.aspx" and qs "id=3&page=2".
			if ( context.Request.QueryString.Count > 0 )
			{
				if ( url.IndexOf('?') != -1)
				{
					url+= "&" + context.Request.QueryString.ToString();
				}
				else
				{
					url+= "?" + context.Request.QueryString.ToString();
				}
			}

			string qs = string.Empty;
			newPath = url;

			// The test is > 0, so a URL that begins with '?' stays whole in newPath and the query
			// is empty.
			if( url.IndexOf('?') > 0 )
			{
				newPath = url.Substring(0, url.IndexOf('?'));
				qs = url.Substring( url.IndexOf('?') + 1);
			}

			filePath = string.Empty;
			filePath = context.Server.MapPath( newPath );

			context.RewritePath(newPath, string.Empty, qs);
		}

		/// <summary>
		/// This method handles the non-documented case of a ~ character being the first 
		/// character in the Redirect string.
		/// </summary>
		internal static string ConvertVirtualPath(string virtualAppRoot, string toBeConverted)
		{
			if ( toBeConverted.Length == 0)
			{
				return toBeConverted;
			}

			// With root "/forum": "~" gives "/forum", and "~/a.aspx", "~\a.aspx" and "~a.aspx" all
			// give "/forum/a.aspx". With root "/", each of the last three gives "/a.aspx".
			if (toBeConverted[0] != '~')
			{
				return toBeConverted;    
			}

			if (toBeConverted.Length == 1)
			{
				return virtualAppRoot;
			}
			else if(toBeConverted[1] == '/' )
			{
				// The length check keeps a root of "/" from producing "//".
				if (virtualAppRoot.Length > 1)  
				{
					return String.Concat(virtualAppRoot, @"/", toBeConverted.Substring(2));
				}

				return String.Concat(@"/", toBeConverted.Substring(2));
			}
			else if(toBeConverted[1] == '\\' )
			{
				if (virtualAppRoot.Length > 1)  
				{
					return String.Concat(virtualAppRoot, @"/", toBeConverted.Substring(2));
				}

				return String.Concat(@"/", toBeConverted.Substring(2));
			}
			else
			{
				if (virtualAppRoot.Length > 1) 
				{
					return String.Concat(virtualAppRoot, @"/", toBeConverted.Substring(1));
				}

				return String.Concat(virtualAppRoot, toBeConverted.Substring(1));
			}
		}
	}
}
