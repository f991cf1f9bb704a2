using System;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using System.Web.UI;

public class _TaxStrategy : Main
{
	private void Page_Load(object sender, System.EventArgs e)
	{
		OnlineHandler.TraceUserStatus(user, "taxstrategy.aspx", -1, conn);
		AddStep("", "");
		AddStep("", "");
		AddStep("", "tax_strategy.aspx");
		Using("tax_strategy.aspx");
		Set("Tax", Settings.Tax);
		Output();
	}

	#region Web Form Designer generated code
	protected override void OnInit(EventArgs e)
	{
		UtilityHandler.RequireLogin();
		
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
	
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
}
