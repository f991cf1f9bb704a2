/*
 * Makes a four-character code, stores it in session under "Captcha" and draws it as a PNG. The
 * image size, font, style and number of noise pixels come from the verifier settings.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using DalroNia.Kernel;
using DalroNia.Provider;

/// <summary>
/// 验证码图片：按验证码设置画出随机字符，存入 Session["Captcha"] 供提交时比对
/// </summary>
public class _Captcha : BasePage
{
    private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private void Page_Load(object sender, EventArgs e)
    {
        Random rnd = new Random();
        string code = "";
        // Each character is drawn from a 32-symbol set without I, O, 0 and 1, giving codes such as
        // "K7QX".
        for (int i = 0; i < 4; i++)
            code += Chars[rnd.Next(Chars.Length)];
        SessionProvider.Set("Captcha", code);

        VerifierSettings v = Settings.Verifier;
        FontStyle style = (v.Bold ? FontStyle.Bold : FontStyle.Regular) | (v.Italic ? FontStyle.Italic : FontStyle.Regular);
        using (Bitmap image = new Bitmap(v.Width, v.Height))
        using (Graphics g = Graphics.FromImage(image))
        using (Font font = new Font(v.FontFamily, v.FontSize, style, GraphicsUnit.Pixel))
        using (MemoryStream png = new MemoryStream())
        {
            g.Clear(Color.White);
            g.DrawString(code, font, Brushes.Black, 2, 2);
            // Impurity gray pixels go at random positions, which may repeat.
            for (int i = 0; i < v.Impurity; i++)
                image.SetPixel(rnd.Next(v.Width), rnd.Next(v.Height), Color.Gray);
            image.Save(png, ImageFormat.Png);
            Response.ContentType = "image/png";
            // NoCache keeps every request fetching a new image that matches the code just stored
            // in session.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            png.WriteTo(Response.OutputStream);
        }
        Response.End();
    }

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
