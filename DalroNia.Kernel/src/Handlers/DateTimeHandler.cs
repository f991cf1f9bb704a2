/*
 * Builds the "date time" format string from the MyTime cookie, using the configured defaults when
 * the cookie is absent or one of its parts is empty.
 */
using System.Web;
using DalroNia.Provider;

namespace DalroNia.Kernel.Handlers
{
	public class DateTimeHandler
	{
		public static string DateTimeFormat
		{
			get
			{
				HttpCookie c = Provider.CookieProvider.Get(CookieId.MyTime);
				string d,t;
				if(c != null)
				{
					d = HttpContext.Current.Server.UrlDecode(c.Values["Date"]);
					t = HttpContext.Current.Server.UrlDecode(c.Values["Time"]);
					// Only an empty part falls back to its default; any other cookie text is used
					// as given.
					switch(d)
					{
						case "":
							d = Settings.Time.DateFormat;
							break;
					}
					switch(t)
					{
						case "":
							t = Settings.Time.TimeFormat;
							break;
					}
				}
				else
				{
					return Settings.Time.DateFormat+" "+Settings.Time.TimeFormat;
				}
				
				return d+" "+t;
			}
		}
	}
}
