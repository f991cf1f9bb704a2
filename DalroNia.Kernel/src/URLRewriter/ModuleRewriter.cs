/*
 * Rewrites request paths by testing each configured rewriter rule in order. Each rule's LookFor
 * pattern is converted against the application path and becomes a case-insensitive regex. The
 * first match turns its SendTo pattern into the new URL, which is handed to Utils.SetQueryString.
 * Paths that contain .aspx are not rewritten.
 */
namespace URLRewriter
{
	using System;
	using System.Web;
	using System.Web.Caching;
	using System.Text.RegularExpressions;
	public class ModuleRewriter : BaseModuleRewriter
	{
		protected override void Rewrite(string requestedPath, HttpApplication app)
		{
			app.Context.Trace.Write("URL Rewrite Module", "Entering Rewrite");
			if (requestedPath.IndexOf(".aspx")<=0) 
			{
				DalroNia.Provider.RewriterRuleCollection rewriterRules = DalroNia.Provider.Settings.Rewriter.Rules;
				for (int i = 0; i < rewriterRules.Count; i++) 
				{		
					// Anchoring with ^ and $ makes the rule match only the whole path, and the
					// regex is rebuilt for every rule on every request.
					string lookFor = "^" + URLRewriter.Utils.ConvertVirtualPath(  app.Context.Request.ApplicationPath, rewriterRules[i].LookFor ) + "$";
					Regex re = new Regex(lookFor,RegexOptions.IgnoreCase);
					if (re.IsMatch(requestedPath)) 
					{
						string sendToUrl = URLRewriter.Utils.ConvertVirtualPath(app.Context.Request.ApplicationPath, re.Replace(requestedPath,rewriterRules[i].SendTo));
						app.Context.Trace.Write("URL Rewrite Module", "rewritten URL:" + sendToUrl);
						URLRewriter.Utils.SetQueryString(app.Context, sendToUrl);

						// Rule order matters, because only the first matching rule is applied.
						break; // exit for loop
					}
				}
			}
			else
			{
				return;
			}
			app.Context.Trace.Write("URL Rewrite Module", "Leaving Rewrite");
			return;
		}

	}

}
