/*
 * Renders the help page. The "page" query value selects the section the template shows and
 * defaults to "help" when it is absent. The forum's level list is loaded into the template data
 * before output.
 */
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;
using System;
using System.Collections;
using System.Data;
using System.Web;

public class _Help : Main {
	private void _OnLoad(object sender, EventArgs e){
		base.Using("about");
		string page = base.Get("page");
		
		// Only an empty value is replaced; any other value passes through unchanged as the section
		// key.
		switch(page){
			case "":
				page = "help";
				break;
			default:
				break;
		}
		
		// A table with a single key set to true lets the template test which help section is
		// active.
		Hashtable help = new Hashtable();
		help[page] = true;
		base.Set("help", help);
		base.AddStep("__this.help", "help_other");
		
		_ReadLevels();
		
		base.Output();
	}
	
	private void _ReadLevels(){
		// Each row of the level table becomes one Level, in the table's order.
		DataTable levels = UtilityHandler.GetLevelList(base.conn);
		Level[] levelArray = new Level[levels.Rows.Count];
		for(int i = 0; i < levelArray.Length; i++){
			levelArray[i] = new Level(levels.Rows[i]);
		}
		
		base.Set("Levels", levelArray);
	}
	
	protected override void OnInit(EventArgs e){
		_UserLoadHandler();
		base.OnInit(e);
	}
	
	private void _UserLoadHandler(){
		this.Load += new System.EventHandler(this._OnLoad);
	}
}
