using System;
using System.Web;


namespace URLRewriter
{
    /// <summary>
    /// Basic HttpModule to use as the base of rewriting rules. Create an inherited class from this and implement your custom Rewrite rules.
    /// </summary>
    public abstract class BaseModuleRewriter : IHttpModule
    {
        #region IHttpModule Members
 
        public virtual void Init(HttpApplication app)
        {
            app.AuthorizeRequest += new EventHandler(this.BaseModuleRewriter_AuthorizeRequest);
        }
 
        public virtual void Dispose()
        {

        }
        #endregion

        protected abstract void Rewrite(string requestedPath, HttpApplication app);

        #region Event Handlers
        /// <summary>
        /// This method executes after the HttpApplication.AuthorizeRequest event is fired.
        /// </summary>
        protected virtual void BaseModuleRewriter_AuthorizeRequest(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            this.Rewrite(app.Request.Path, app);
        }
        #endregion
    }
}
