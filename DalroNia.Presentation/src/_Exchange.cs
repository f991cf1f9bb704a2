/*
 * Converts a member's balance from one credit type to another. GET shows the member's credits
 * without the one keyed "Mall". POST checks the operation password and amount, works out both
 * quantities from the two rates and applies them in one conditional UPDATE. The table name is
 * built from BaseConfigs.GetTablePrefix.
 */
using System;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using DalroNia.Provider;
using DalroNia.Kernel;
using static DalroNia.Kernel.DALFactory.DataAccess;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Config;

namespace DalroNia.Presentation {
    public class _Exchange: Main {
        private void Page_Load(System.Object sender, System.EventArgs e) {
			if (IsGet) {
				Using("action.exchange.aspx");
				Tips();
				Output();
			}
			else {
				Submit();
			}
        }
        private void Tips() {
			DataTable dt = DataService.GetMemberById(user.UID, conn);
			Member item = new Member(dt.Rows[0],conn);
			// The "Mall" credit is removed from the copy shown on the form only, and Submit still
			// looks credits up by the posted keys.
			item.Credits.Remove(item.Credits["Mall"]);
			Set("item",item);
			AddStep("转换详细","javascript:;");
			AddStep("规则说明","");
			AddStep("转换记录","");
        }
        private void Submit() {
			string pwd = Post("pwd");
			if( pwd == "" ) {
				Prompt("请输入您的操作密码！");
			}
			if( Text.MD5(pwd) != user.Password ) {
				Prompt("原操作密码与您目前的设置不符合！");
			}
			string input = Post("amount");
			if( Text.IsNumeric(input) == false ) {
				Prompt("转换数量必须为数字！");
			}
			int amount = int.Parse(input);
			if( amount <= 0 ) {
				Prompt("转换数量必须大于零！");
			}

			DataTable dt = DataService.GetMemberById(user.UID, conn);
			Member item = new Member(dt.Rows[0],conn);
			Credit source = item.Credits[Post("source")];
			Credit target = item.Credits[Post("target")];
			if( source == null ) {
				Prompt("不存在您欲进行转换的源币种。");
			}
			if( target == null ) {
				Prompt("不存在您欲进行转换的目标币种。");
			}
			// The long cast keeps the multiplication from overflowing int, and integer division
			// truncates both steps. Amount 10, source rate 3 and target rate 4 give change 30/4=7
			// and cost 28/3=9, so 9 is deducted, not 10.
			long change = (long)amount*source.Rate/target.Rate;
			long cost = change*target.Rate/source.Rate;
			if( cost > source.Value) {
				Prompt("您的数量不足够进行转换，您做多只能进行"+ source.Value +source.Unit+source.Name +"的转换。");
			}

			string sql = "update "+BaseConfigs.GetTablePrefix+"Member set "+source.Field+"="+source.Field+"-"+cost+",";
			// The "source >= cost" condition applies the deduction only while the balance still
			// covers it. If no row changes, the page reports too little balance.
			sql += target.Field+"="+target.Field+"+"+change+" where UID="+user.UID+" and "+source.Field+">="+cost;
			if( conn.ExecuteNonQuery(sql) == 0 ) {
				Prompt("您的数量不足够进行转换。");
			}

			Prompt("成功转换币种"+cost+source.Unit+source.Name+"到"+change+target.Unit+target.Name,null,"已完成操作！",null,false);
        }
		protected override void OnInit(System.EventArgs e) {
			DalroNia.Kernel.Handlers.UtilityHandler.RequireLogin();
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
    }
}
