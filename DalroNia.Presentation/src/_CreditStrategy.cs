/*
 * Renders the credit rule settings page. It records the user's location, builds the breadcrumb and
 * selects the CreditStrategy template. It then gives the template the credit list plus one
 * CreditStrategy per rule read from the Creditsolution config file. OnInit calls RequireLogin
 * before InitializeComponent attaches Page_Load.
 */
using System;

using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;

using DalroNia.Provider;

using System.Xml;

public class _CreditStrategy : DalroNia.Kernel.Main
{
    private void Page_Load(object sender, EventArgs e)
    {
        OnlineHandler.TraceUserStatus(user, "中级设置", -1, conn);

        AddStep("应用", "/Kernel/CreditStrategy.aspx");
        AddStep("修改积分规则", "");
        AddStep("默认设置", "/Kernel/CreditStrategy.aspx?ChangeType=Default");

        // The template is chosen first, and Output runs only after both Set calls so the page
        // receives Credits and CreditStrategy.
        Using("CreditStrategy");

        Set("Credits", UtilityHandler.GetCredits());

        GetCreditStrategy();

        Output();
    }

    private void GetCreditStrategy()
    {
        string XmlFile = Fetch.MapPath("/config/Creditsolution.config");

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.Load(XmlFile);
        XmlNodeList xn = xmldoc.DocumentElement.ChildNodes;

        // The array is sized to the number of root child nodes, so every child is read as a rule,
        // and an empty root gives an empty array.
        CreditStrategy[] cs = new CreditStrategy[xn.Count];

        for (int i = 0; i < xn.Count; i++)
        {
            cs[i] = new CreditStrategy();
            cs[i].Action = xn[i].SelectSingleNode("Action").InnerText;
            // Each child must contain Action and Credit0 to Credit6. A missing element makes
            // InnerText throw on null, and non-integer text makes int.Parse throw, so one bad rule
            // fails the whole page.
            cs[i].Credit0 = int.Parse(xn[i].SelectSingleNode("Credit0").InnerText);
            cs[i].Credit1 = int.Parse(xn[i].SelectSingleNode("Credit1").InnerText);
            cs[i].Credit2 = int.Parse(xn[i].SelectSingleNode("Credit2").InnerText);
            cs[i].Credit3 = int.Parse(xn[i].SelectSingleNode("Credit3").InnerText);
            cs[i].Credit4 = int.Parse(xn[i].SelectSingleNode("Credit4").InnerText);
            cs[i].Credit5 = int.Parse(xn[i].SelectSingleNode("Credit5").InnerText);
            cs[i].Credit6 = int.Parse(xn[i].SelectSingleNode("Credit6").InnerText);
        }

        Set("CreditStrategy", cs);
    }

    #region Web Form Designer generated code
    protected override void OnInit(EventArgs e)
    {
        // RequireLogin runs ahead of InitializeComponent, which is where Page_Load gets attached
        // to Load.
        UtilityHandler.RequireLogin();

        //
        // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
        //
        InitializeComponent();
        base.OnInit(e);
    }

    /// <summary>
    /// 设计器支持所需的方法 - 不要使用代码编辑器修改
    /// 此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
        this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion

}
