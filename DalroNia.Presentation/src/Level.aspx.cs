/*
 * Renders a level list page: init requires login and hooks Load, which records the user's status,
 * adds a three-step trail, selects Level.xsl, sets "List" from the level rows, then outputs.
 */
using System;
using System.Data;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;

public class _Level : Main
{
	protected override void OnInit(EventArgs e)
	{
		// The login check runs before base.OnInit.
		UtilityHandler.RequireLogin();
		InitializeComponent();
		base.OnInit(e);
	}
	private void InitializeComponent()
	{
		Load += OnLoad;
	}
	private void OnLoad(object sender, EventArgs e)
	{
		OnlineHandler.TraceUserStatus(user, "级别管理", -1, conn);
		AddStep("网站管理", "site.aspx");
		AddStep("会员总控", "manage.aspx");
		AddStep("级别管理", "level.aspx");
		Using("Level.xsl");
		Body();
		Output();
	}
	private void Body()
	{
		DataTable rs = UtilityHandler.GetLevelList(conn);
		// An empty table gives an empty array.
		Level[] list = new Level[rs.Rows.Count];
		for (int i = 0; i < rs.Rows.Count; ++i)
			list[i] = new Level(rs.Rows[i]);
		Set("List", list);
	}
}
