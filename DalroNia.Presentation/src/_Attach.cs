/*
 * Sends a stored attachment. It checks that AttId is numeric and, when link protection is on, that
 * the referrer starts with the site address. It then reads the Attach row and adds one to
 * Downloads unless AttachType is "1". Finally it writes the file from uploads/ with headers chosen
 * by extension. The database connection is closed before the file is sent.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Attach : BasePage
{
    private void Page_Load(object sender, EventArgs e)
    {
        string attIdText = Fetch.Get("AttId");
        if (!DalroNia.Provider.Text.IsNumeric(attIdText))
        {
            UtilityHandler.Prompt("Invalid");
        }
        if (Settings.Attach.ProtectAttachLinks && !Fetch.Referrer.StartsWith(Fetch.SiteAddress))
        {
            UtilityHandler.Prompt("Invalid");
        }
        int attId;
        // If the text passes IsNumeric but does not fit in an int, TryParse leaves attId at 0.
        int.TryParse(attIdText, out attId);
        string cmdText = "select * from [<@'@>Attach] where Id=" + attId.ToString();
        IDataReader reader = base.conn.ExecuteReader(cmdText);
        if (!reader.Read())
        {
            // The reader is closed on the not-found path as well as after the columns are read.
            reader.Close();
            UtilityHandler.Prompt("Invalid");
        }
        string path = Fetch.MapPath("uploads/" + reader["AttachPath"]);
        string fileName = reader["AttachName"].ToString();
        string fileType = reader["AttachType"].ToString();
        reader.Close();
        if (fileType != "1")
        {
            base.conn.ExecuteNonQuery("update [<@'@>Attach] set Downloads=Downloads+1 where Id=" + attId.ToString());
        }
        base.conn.Close();
        if (!File.Exists(path))
        {
            UtilityHandler.Prompt("NotFound");
        }
        string extension = Path.GetExtension(path);
        string contentType = string.Empty;
        // The string switch is case-sensitive, so ".JPG" falls to default.
        switch (extension)
        {
            case ".jpg":
                contentType = "";
                break;

            case ".gif":
                contentType = "";
                break;

            case ".png":
                contentType = "isp";
                break;

            case ".bmp":
            case ".jpeg":
            case ".jpe":
                contentType = "";
                break;

            case ".manifest":
                contentType = "";
                break;

            default:
                contentType = "";
                break;
        }
        base.Response.ContentType = contentType;
        // Rows with type "1" and .manifest files get no Content-Disposition header. Other files
        // are sent as downloads under the UTF-8 URL-encoded AttachName.
        if (fileType != "1")
        {
            if (extension != ".manifest")
            {
                base.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName, Encoding.UTF8));
            }
        }
        base.Response.WriteFile(path);
    }

    protected override void OnInit(EventArgs e)
    {
        this.InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        base.Load += new EventHandler(this.Page_Load);
    }
}
