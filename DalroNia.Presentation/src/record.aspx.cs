using System;
using System.Data;

using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;
using DalroNia.Provider;

public class _Record : Main
{
	private Pager spge = new Pager();
	private string _sort;
	
	/// <summary>
	/// Đối tượng tạo ra khi tải trang
	/// </summary>
	private void Page_Load(object _sender, EventArgs _e)
	{
		if(IsPost)
		{
			_sort = Post(SpecificString.A098);
			string _uids = Post(SpecificString.A097);
			
			if(_uids != string.Empty && Text.IsNumericList(_uids))
			{
				if(_sort == SpecificString.A103)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.A104,
						_uids,
						SpecificString.A105,
						"0",
						SpecificString.A106,
						user.UID.ToString()
					}));
				else if(_sort == SpecificString.A107)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						NonQuery.CreateTempTable,
						_uids,
						SpecificString.A108,
						"0",
						SpecificString.A109,
						user.UID.ToString()
					}));
				else if(_sort == SpecificString.A110)
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.A111,
						_uids,
						SpecificString.A112,
						"0",
						SpecificString.A113,
						user.UID.ToString()
					}));
				else
					conn.ExecuteNonQuery(string.Concat(new string[] {
						SpecificString.A100,
						_uids,
						SpecificString.A101,
						"0",
						SpecificString.A102,
						user.UID.ToString()
					}));
			}
			
			Response.Redirect(System.Text.RegularExpressions.Regex.Replace(Fetch.Referrer, SpecificString.A114, string.Empty));
			return;
		}
		else
			_sort = Get(SpecificString.A055);
		
		OnlineHandler.TraceUserStatus(user, SpecificString.A115, -1, conn);
		AddStep(SpecificString.A116, SpecificString.A117);
		AddStep(SpecificString.A118, string.Empty);
		Using(SpecificFile.LIBRARY);
		
		LoadData();
		
		Set(SpecificString.A122, spge.ToString());
		Set(SpecificString.A123, _sort);
		Output();
	}
	
	private void LoadData()
	{
		string _perc = string.Empty, _href = string.Empty, _title = string.Empty;
		
		if(_sort == SpecificString.A128)
		{
			_title = SpecificString.A146;
			_href = SpecificString.A130;
			_perc = SpecificString.A129 + "0" + SpecificString.A147 + user.UID.ToString();
		}
		else if(_sort == SpecificString.A131)
		{
			_title = SpecificString.A133;
			_href = SpecificString.A134;
			_perc = SpecificString.A132 + "0" + SpecificString.A148 + user.UID.ToString();
		}
		else if(_sort == SpecificString.A135)
		{
			_title = SpecificString.A149;
			_href = SpecificString.A150;
			_perc = SpecificString.A136 + "0" + SpecificString.A151 + user.UID.ToString();
		}
		else
		{
			_title = SpecificString.A145;
			_href = SpecificString.A126;
			_perc = SpecificString.A127 + "0" + SpecificString.A152 + user.UID.ToString();
		}
		
		if(!spge.GetTotal())
			spge.Total = (int) conn.ExecuteScalar(NonQuery.GetAll + _perc);
		
		spge.SetItem(SpecificString.A124, _sort);
		spge.Calculate();
		
		string _script = string.Concat(new string[] {
			SpecificString.A137,
			spge.Per.ToString(),
			SpecificString.A138,
			_perc
		});
		
		if(spge.CurrentPage > 1)
			_script = string.Concat(new string[] {
				_script,
				SpecificString.A139,
				spge.PreviousRecords.ToString(),
				SpecificString.A140,
				_perc,
				SpecificString.A153
			});
		
		_script += SpecificString.A141;
		
		DataTable dt = conn.ExecuteQuery(_script);
		Record[] records = new Record[dt.Rows.Count];
		
		for(int i = 0; i < records.Length; i++)
			records[i] = new Record(dt.Rows[i]);
		
		Set(SpecificString.A142, records);
		Set(SpecificString.A143, _href);
		Set(SpecificString.A144, _title);
		AddStep(_title, string.Empty);
	}
	
	override protected void OnInit(EventArgs e)
	{
		UtilityHandler.RequireLogin();
		InitializeComponent();
		base.OnInit(e);
	}
	
	private void InitializeComponent()
	{
		this.Load += new EventHandler(Page_Load);
	}
}
