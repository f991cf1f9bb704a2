/*
 * Carries out moderator actions on a set of topics. A POST runs the admin attachment cleanup
 * first, then reads the topic list, board id and action. CheckTopics loads the topics, collects
 * their authors and checks permissions topic by topic, and the switch then runs the action's SQL;
 * ResetTopicsList clears the topped-topic cache and reports the result. A GET from an admin, a
 * manager or a moderator of the board with the move action deletes the moved entries and clears
 * two caches. The fields set in Page_Load are shared by every action method, so CheckTopics must
 * run before any of them.
 */
using System;
using System.Data;
using System.IO;
using DalroNia.Kernel;
using DalroNia.Provider;
using DalroNia.Kernel.Handlers;
using DalroNia.Kernel.Entity;
using static DalroNia.Kernel.DALFactory.DataAccess;

public class _Operate:Main
{
	/// <summary>
	/// TopicsList is the posted id list. fid is the board id, overwritten by CheckTopics from the
	/// topic rows. authorIds starts as authorIdsHead and grows by one entry per topic.
	/// </summary>
	string TopicsList,fid,action,authorIds;
	/// <summary>
	/// Loaded by CheckTopics and read again by Del for the per-board counter updates.
	/// </summary>
	DataTable topicTable;
	void Page_Load( object sender , System.EventArgs e )
	{
		if (IsPost)
		{
			// Runs for every POST but acts only when an admin sends a matching token.
			ClearAttachments();
			TopicsList=Post(SingleQuestWord.topicsList);
			fid=Post(SingleQuestWord.fid);
			action=Get(SingleQuestWord.action);
			authorIds=SingleCodeWord.authorIdsHead;
			// Must precede the switch, because it fills topicTable, authorIds and fid.
			CheckTopics();

			switch (action)
			{
				case SingleCodeWord.top:TopicsTop(1);break;
				case SingleCodeWord.areaTop:TopicsTop(2);break;
				case SingleCodeWord.globalTop:TopicsTop(3);break;
				case SingleCodeWord.unTopics:UnTopics();break;
				case SingleCodeWord.lockTopics:LockTopics();break;
				case SingleCodeWord.unlockTopics:UnlockTopics();break;
				case SingleCodeWord.distill:EliteTopics();break;
				case SingleCodeWord.uneliteTopics:UneliteTopics();break;
				case SingleCodeWord.raise:RaiseTopics();break;
				case SingleCodeWord.sink:SinkTopics();break;
				case SingleCodeWord.del:Del();break;
				case SingleCodeWord.decorate:DecorateTitle();break;
				default:Prompt(SingleTipWord.operationTypeErrorMessage);break;
			}
		}
		else if (user.IsAdmin || user.IsManager || user.ModeratorOf(int.Parse(Get(SingleQuestWord.fid))))
		{
			// The topic ids are spliced into the SQL only after IsNumericList accepts them.
			if (Get(SingleQuestWord.action)==SingleCodeWord.move && Text.IsNumericList(Get(SingleQuestWord.topicID)))
			{
				conn.ExecuteNonQuery(SingleCodeWord.delMovedSQL+SqlEncode(Get(SingleQuestWord.fid))+SingleCodeWord.delMovedSQLMiddle+Get(SingleQuestWord.topicID));
				CacheProvider.Remove(SingleCodeWord.boardListCache);
				CacheProvider.Remove(SingleCodeWord.toppedCache);
			}
		}
	}

	void CheckTopics()
	{
		// The list must pass both the safety check and the numeric-list check; otherwise the
		// invalid-operation prompt is shown.
		if (Text.IsSafety(TopicsList) && Text.IsNumericList(TopicsList))
		{
			topicTable=conn.ExecuteQuery(SingleCodeWord.selectTopicsSQL+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
			int Fid=-1;
			foreach (DataRow row in topicTable.Rows)
			{
				// Each topic's author is appended before the admin skip, so admins still collect
				// authors for the credit and user updates.
				authorIds+=SingleCodeWord.separation+SqlEncode(row[QueryColumnWords.postAuthorId].ToString());
				// Admins skip the board and permission checks entirely.
				if (user.IsAdmin)
				{
					continue;
				}

				// The first row sets Fid, and a later row from a different board triggers the
				// cross-board prompt. fid follows the topic's board, so the links after the action
				// point there.
				if (Fid!=(int)row[QueryColumnWords.fid])
				{
					if (Fid!=-1)
					{
						Prompt(SingleTipWord.prohibitCrossModeratorForumMessage);
					}
					Fid=(int)row[QueryColumnWords.fid];
					fid=row[QueryColumnWords.fid].ToString();
				}

				// The user must be a manager or a moderator of that board.
				if (!user.IsManager && !user.ModeratorOf(Fid))
				{
					Prompt(SingleTipWord.noEnablePermissionsMessage);
				}
				else
				{
					User poster=new User((int)row[SingleQuestWord.postUserID],conn);

					// Acting on one's own topics skips the permission checks below.
					if (user.UID!=poster.UID)
					{
						// Managers use their global moderator permission; moderators use the
						// permission stored for this board.
						ModeratorPermission permission=user.IsManager ? user.ManagePermission.Moderator : UserHandler.GetModeratorPermission(user.UID,Fid,conn);

						if ((action==SingleCodeWord.top || action==SingleCodeWord.areaTop || action==SingleCodeWord.globalTop) && !permission.AllowTopTopics)
						{
							Prompt(SingleTipWord.prohibitTopTopicsMessage);
						}
						if (action==SingleCodeWord.unTopics && !permission.AllowUntopTopics)
						{
							Prompt(SingleTipWord.prohibitUntopTopicsMessage);
						}
						if (action==SingleCodeWord.lockTopics && !permission.AllowLockTopics)
						{
							Prompt(SingleTipWord.prohibitLockTopicsMessage);
						}
						if (action==SingleCodeWord.unlockTopics && !permission.AllowUnlockTopics)
						{
							Prompt(SingleTipWord.prohibitUnlockTopicsMessage);
						}
						if (action==SingleCodeWord.distill && !permission.AllowEliteTopics)
						{
							Prompt(SingleTipWord.prohibitEliteTopicsMessage);
						}
						if (action==SingleCodeWord.uneliteTopics && !permission.AllowUneliteTopics)
						{
							Prompt(SingleTipWord.prohibitUneliteTopicsMessage);
						}
						if (action==SingleCodeWord.decorate && !permission.AllowDecorateTopics)
						{
							Prompt(SingleTipWord.prohibitDecorateTopicsMessage);
						}
						// Further checks depend on the poster's rank: moderator, manager or admin,
						// each with its own permission flag.
						if (!user.IsManager && poster.ModeratorOf(Fid) && !permission.AllowOperateMedorator)
						{
							Prompt(SingleTipWord.prohibitOperateModeratorMessage);
						}
						if (poster.IsManager && !permission.AllowOperateManager)
						{
							Prompt(SingleTipWord.prohibitOperateManagerMessage);
						}
						if (poster.IsAdmin && !permission.AllowOperateAdmin)
						{
							Prompt(SingleTipWord.prohibitOperateAdminMessage);
						}
					}
				}
			}
		}
		else
		{
			Prompt(SingleTipWord.invalidOperateMessage);
		}
	}

	void ClearAttachments()
	{
		// Requires admin status and a posted token equal to OperationToken for this user and the
		// manage scope.
		if (user.IsAdmin && Post(SingleQuestWord.adminToken)==UserHandler.OperationToken(user,SingleQuestWord.manage))
		{
			string cachedName=Post(SingleQuestWord.cachedName);
			if (cachedName==string.Empty)
			{
				// An empty name prompts before any file is looked up.
				Prompt(SingleTipWord.missingUsernameMessage);
			}

			IDataReader reader=conn.ExecuteReader(SingleCodeWord.selectAttachSQL+SqlEncode(cachedName)+SingleCodeWord.selectAttachSQLEnd);
			// Each listed file is deleted from disk. Failures are ignored, so one missing file
			// does not stop the others, and the rows are deleted afterwards and their count
			// reported.
			while (reader.Read())
			{
				try
				{
					File.Delete(Fetch.MapPath(SingleCodeWord.appVirtualPath+reader[SingleQuestWord.cachedName]));
				}
				catch{}
			}
			reader.Close();

			int rows=conn.ExecuteNonQuery(SingleCodeWord.deleteAttachSQL+SqlEncode(cachedName)+SingleCodeWord.deleteAttachSQLEnd);
			Prompt(SingleTipWord.adminTokenMessage1+rows.ToString()+SingleTipWord.adminTokenMessage2,null,SingleTipWord.returnCachedManage,null,false);
		}
	}

	void Del()
	{
		// The topics are deleted first. Each board's counters are then decreased using the rows
		// that CheckTopics loaded beforehand, with parameters @p0 and @p1 carrying the values.
		int rows=conn.ExecuteNonQuery(SingleCodeWord.delTopicsSQL+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		foreach (DataRow row in topicTable.Rows)
		{
			conn.ExecuteNonQuery("UPDATE [<@'@>Board] SET Topics=Topics-1, Replies=Replies-@p0 WHERE Id=@p1",row["Replies"],row["BoardId"]);
			// Site totals are adjusted in memory for every topic and saved once after the loop.
			Settings.Statistic.Topics--;
			Settings.Statistic.Replies-=(int)row["Replies"];
		}
		Settings.Statistic.Save();

		ResetTopicsList(rows,SingleTipWord.succeededDelTopicsMessage);
	}

	void DecorateTitle()
	{
		string value=Get(SingleQuestWord.titleValue);
		string name=SingleTipWord.succeededEditTitleMessage;
		// The cancel value clears the title decoration instead of setting one.
		if (value==SingleCodeWord.cancelDecorate)
		{
			value="";
			name=SingleTipWord.successfulCancellationMessage;
		}
		int rows=conn.ExecuteNonQuery(SingleCodeWord.titleSQL+SqlEncode(value)+SingleCodeWord.topicsTypeSQLHead+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,name);
	}

	void TopicsTop(int type)
	{
		// type is 1 for top, 2 for area top and 3 for global top, as chosen in the switch.
		int rows=conn.ExecuteNonQuery(SingleCodeWord.updateTopicsTopSQLCommand+type+SingleCodeWord.updateTopicsTopSQLEnd+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		// The authors' credits are recalculated with the Top action after the update.
		UserHandler.CalculateCredits(authorIds,DalroNia.Kernel.Action.Top,conn);
		ResetTopicsList(rows,SingleTipWord.succeededAffectMessage);
	}

	void UnTopics()
	{
		int rows=conn.ExecuteNonQuery(SingleCodeWord.untopicsSQLCommand+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.successfulCancellationMessage);
	}

	void EliteTopics()
	{
		// The authors' user rows are updated before the topics. Unlike UneliteTopics, this path
		// also recalculates credits.
		conn.ExecuteNonQuery(SingleCodeWord.eliteUsersSQL+authorIds+SingleCodeWord.usersSQLEnd);
		int rows=conn.ExecuteNonQuery(SingleCodeWord.eliteSQLCommand+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		UserHandler.CalculateCredits(authorIds,DalroNia.Kernel.Action.Elite,conn);
		ResetTopicsList(rows,SingleTipWord.succeededEliteMessage);
	}

	void UneliteTopics()
	{
		conn.ExecuteNonQuery(SingleCodeWord.uneliteUsersSQL+authorIds+SingleCodeWord.usersSQLEnd);
		int rows=conn.ExecuteNonQuery(SingleCodeWord.uneliteSQLCommand+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.successfulCancellationMessage);
	}

	void UnlockTopics()
	{
		int rows=conn.ExecuteNonQuery(SingleCodeWord.unlockSQLCommand+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.succeededUnlockMessage);
	}

	void LockTopics()
	{
		int rows=conn.ExecuteNonQuery(SingleCodeWord.lockSQLCommand+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.succeededLockMessage);
	}

	void RaiseTopics()
	{
		// Raise and sink both stamp the current database time into the topics.
		int rows=conn.ExecuteNonQuery(SingleCodeWord.raiseSQLCommand+DataService.Now()+SingleCodeWord.raiseSQLMiddle+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.succeededRaiseMessage);
	}

	void SinkTopics()
	{
		int rows=conn.ExecuteNonQuery(SingleCodeWord.sinkSQLCommand+DataService.Now()+SingleCodeWord.sinkSQLMiddle+TopicsList+SingleCodeWord.topicsTypeSQLEnd);
		ResetTopicsList(rows,SingleTipWord.succeededSinkMessage);
	}

	void ResetTopicsList(int rows,string name)
	{
		// The topped-topic cache is cleared after every action. The prompt shows the affected row
		// count and links to the board in fid.
		CacheProvider.Remove(SingleCodeWord.toppedCache);
		Prompt(SingleTipWord.operate1+rows+SingleTipWord.operate2+name+SingleTipWord.operate3,null,SingleCodeWord.forumLink+fid,SingleCodeWord.topicsListLink+fid,false);
	}

	override protected void OnInit(EventArgs e)
	{
		// Login is required before the Load handler is attached.
		UtilityHandler.RequireLogin();
		InitializeComponent();
		base.OnInit(e);
	}

	void InitializeComponent()
	{
		this.Load+=new System.EventHandler(this.Page_Load);
	}
}
