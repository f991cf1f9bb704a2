/*
 * Runs whatever SQL text is in the text box as a non-query and prompts with the number of affected
 * rows. OleDb and SqlClient errors are shown as prompts.
 */
using System;
using DalroNia.Kernel;

namespace DalroNia.Admin {

    public class ExecuteSql : BaseControl {

        protected System.Web.UI.WebControls.TextBox sql;

        private void Page_Load(object sender, System.EventArgs ev) {

		}

		protected void SavePost(object sender, System.EventArgs ev)		{
			int rows = 0;
			try {
				rows = conn.ExecuteNonQuery(sql.Text);
			}
            catch(System.Data.OleDb.OleDbException e) {
				Prompt(e.Message);
			}
            catch (System.Data.SqlClient.SqlException e) {
                Prompt(e.Message);
            }
            Prompt("执行完毕，" + rows + "条记录受影响");
		}

		protected override void OnInit(System.EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.Load += new System.EventHandler(Page_Load);
		}
	}
}
