/*
 * Base page that gives each request one lazily created database connection and a user object built
 * on it, closes that connection when the page unloads, and offers a captcha check against the
 * session value.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DalroNia.Provider;
using DalroNia.Kernel.Entity;


namespace DalroNia.Kernel
{
    public class BasePage : Page
    {
        private Connection _conn;
        private User _user;

        public Connection conn
        {
            get
            {
                // Created on first use, so a page that never touches the database never builds a
                // connection.
                if (_conn == null)
                    _conn = new Connection();
                return _conn;
            }
        }

        /// <summary>
        /// 根据当前用户权限创建的实例
        /// </summary>
        public User user
        {
            get
            {
                // Built on conn, so reading user also creates the connection.
                if (_user == null)
                    _user = new User(conn);

                return _user;
            }
        }

        /// <summary>
        /// 资源回收
        /// </summary>
        protected virtual void Finish()
        {
            // Nothing is closed when no connection was created or it is no longer connected.
            if (_conn != null && _conn.Connected)
                _conn.Close();
        }

        /// <summary>
        /// 卸载页面时关闭连接
        /// </summary>
        protected void Page_UnLoad(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// 调验证码
        /// </summary>
        protected virtual void Verify()
        {
            string CaptchaInput = Fetch.Post("captcha");
            if (SessionProvider.Get("Captcha") == null)
                new Terminator().Alert("验证码输入错误！");
            // The input is upper-cased before being compared with the stored captcha.
            if (SessionProvider.Get("Captcha").ToString() != CaptchaInput.ToUpper())
                new Terminator().Alert("验证码输入错误！");
            // Removing the entry means a later Verify finds no captcha and alerts, so one captcha
            // cannot pass twice.
            SessionProvider.Remove("Captcha");
        }
    }
}
