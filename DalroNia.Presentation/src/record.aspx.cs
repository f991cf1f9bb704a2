/*
 * Shows one kind of the logged-in user's records (sell, transfer out, transfer in, or buy as the
 * fallback) one page at a time, and hides selected records on postback. On a post, Page_Load runs
 * one hide statement for the posted id list and then redirects back to the referring page.
 * Otherwise it reads the kind from the query string, adds the breadcrumbs, picks the template and
 * calls LoadData. LoadData builds the filter for that kind, works out the pager's total and page
 * window, and loads one page of rows into Record objects for the template. OnInit requires a login
 * before Load is wired.
 */
using System;
using System.Data;

using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

public class _Record : Main
{
	private Pager recordPager = new Pager();
	/// <summary>
	/// Holds the kind key. Page_Load sets it before LoadData reads it, and any value that matches
	/// no branch selects the buy branch.
	/// </summary>
	private string _sort;
	
	/// <summary>
	/// Đối tượng tạo ra khi tải trang
	/// </summary>
	private void Page_Load(object _sender, EventArgs _e)
	{
		if(IsPost)
		{
			_sort = Post(SpecificString.SortFormKey);
			string _recordIds = Post(SpecificString.IdsFormKey);
			
			// Hiding runs only for a non-empty id list that passes the numeric-list check. Any
			// other post still redirects without changing anything.
			if(_recordIds != string.Empty && Text.IsNumericList(_recordIds))
			{
				if(_sort == SpecificString.HideSell)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.HideSellSql,
						_recordIds,
						SpecificString.HideSellHidden,
						"0",
						SpecificString.HideSellOwner,
						user.UID.ToString()
					}));
				else if(_sort == SpecificString.HideTransferOut)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						NonQuery.HideTransferOutSql,
						_recordIds,
						SpecificString.HideTransferOutHidden,
						"0",
						SpecificString.HideTransferOutOwner,
						user.UID.ToString()
					}));
				else if(_sort == SpecificString.HideTransferIn)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.HideTransferInSql,
						_recordIds,
						SpecificString.HideTransferInHidden,
						"0",
						SpecificString.HideTransferInOwner,
						user.UID.ToString()
					}));
				else
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.HideBuySql,
						_recordIds,
						SpecificString.HideBuyHidden,
						"0",
						SpecificString.HideBuyOwner,
						user.UID.ToString()
					}));
			}
			
			// Text matching the total pattern is removed from the referrer before redirecting. The
			// return skips the rendering steps below.
			Response.Redirect(System.Text.RegularExpressions.Regex.Replace(Fetch.Referrer, SpecificString.TotalParamPattern, string.Empty));
			return;
		}
		else
			_sort = Get(SpecificString.SortQueryKey);
		
		// Rendering steps run only on GET requests, after the user's online status is recorded.
		OnlineHandler.TraceUserStatus(user, SpecificString.OnlineStatus, -1, conn);
		AddStep(SpecificString.UserCenterText, SpecificString.UserCenterUrl);
		AddStep(SpecificString.RecordsText, string.Empty);
		Using(SpecificFile.RecordTemplate);
		
		LoadData();
		
		Set(SpecificString.PagerAttribute, recordPager.ToString());
		Set(SpecificString.SortAttribute, _sort);
		Output();
	}
	
	private void LoadData()
	{
		string _condition = string.Empty, _href = string.Empty, _title = string.Empty;
		
		if(_sort == SpecificString.ListSell)
		{
			_title = SpecificString.SellTitle;
			_href = SpecificString.SellUrl;
			_condition = SpecificString.SellHidden + "0" + SpecificString.SellCondition + user.UID.ToString();
		}
		else if(_sort == SpecificString.ListTransferOut)
		{
			_title = SpecificString.TransferOutTitle;
			_href = SpecificString.TransferOutUrl;
			_condition = SpecificString.TransferOutHidden + "0" + SpecificString.TransferOutCondition + user.UID.ToString();
		}
		else if(_sort == SpecificString.ListTransferIn)
		{
			_title = SpecificString.TransferInTitle;
			_href = SpecificString.TransferInUrl;
			_condition = SpecificString.TransferInHidden + "0" + SpecificString.TransferInCondition + user.UID.ToString();
		}
		else
		{
			_title = SpecificString.BuyTitle;
			_href = SpecificString.BuyUrl;
			_condition = SpecificString.BuyHidden + "0" + SpecificString.BuyCondition + user.UID.ToString();
		}
		
		// Rows are counted only when GetTotal returns false, so a total the pager already has
		// skips the count query. The cast expects the scalar to be an int.
		if(!recordPager.GetTotal())
			recordPager.Total = (int) conn.ExecuteScalar(NonQuery.CountSql + _condition);
		
		// The sort key and the total are set before Calculate, so that Per, CurrentPage and
		// PreviousRecords are ready when they are read below.
		recordPager.SetItem(SpecificString.SortPagerKey, _sort);
		recordPager.Calculate();
		
		string _sql = string.Concat(new string[] {
			SpecificString.PageSelectTop,
			recordPager.Per.ToString(),
			SpecificString.PageFrom,
			_condition
		});
		
		// Pages after the first add a skip clause over the same condition. For example, if
		// PreviousRecords is 40 on page 3 with Per at 20, the first 40 matching rows are left out.
		if(recordPager.CurrentPage > 1)
			_sql = string.Concat(new string[] {
				_sql,
				SpecificString.PageSkipTop,
				recordPager.PreviousRecords.ToString(),
				SpecificString.PageSkipFrom,
				_condition,
				SpecificString.PageSkipOrder
			});
		
		_sql += SpecificString.PageOrder;
		
		DataTable dt = conn.ExecuteQuery(_sql);
		Record[] records = new Record[dt.Rows.Count];
		
		// Builds one Record per returned row, keeping the query's order.
		for(int i = 0; i < records.Length; i++)
			records[i] = new Record(dt.Rows[i]);
		
		Set(SpecificString.RecordsAttribute, records);
		Set(SpecificString.HrefAttribute, _href);
		Set(SpecificString.TitleAttribute, _title);
		// Adds the kind's title as a third breadcrumb, after the two steps added in Page_Load.
		AddStep(_title, string.Empty);
	}
	
	override protected void OnInit(EventArgs e)
	{
		// The login check runs before Page_Load is attached to Load and before base
		// initialization.
		UtilityHandler.RequireLogin();
		InitializeComponent();
		base.OnInit(e);
	}
	
	private void InitializeComponent()
	{
		this.Load += new EventHandler(Page_Load);
	}
}
