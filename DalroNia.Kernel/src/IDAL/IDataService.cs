/*
 * Declares the data-access contract for boards, categories, members, links, subjects, moderators,
 * attachments, topics and replies. Every member except the four date helpers takes a
 * DalroNia.Provider Connection as its last argument, so the caller supplies the connection and
 * each call runs against it. Results come back as DataTable, IDataReader, int, bool or out
 * parameters, depending on the member.
 */
using System.Data;
using DalroNia.Provider;
using DalroNia.Kernel.Entity;

namespace DalroNia.Kernel.IDAL
{
	public interface IDataService
	{

		#region Collect_common
		DataTable GetBoardList(Connection conn);

		DataTable GetSimpleBoardList(string condition,string sortby,Connection conn);

		int AddBoard(string name,
			int categoryid,int parentid,string desc,string icon,string announcement, 
			bool hidden,bool horizontal,int columns,Connection conn); 	

		/// <summary>
		/// This returns an IDataReader rather than a DataTable, so the caller must close or dispose
		/// it after reading; GetTopicById and GetSubjectById work the same way.
		/// </summary>
		IDataReader GetBoardById(int id,Connection conn);
		
		int DeleteBoard(int id,Connection conn);
		
		/// <summary>
		/// Both ids and sort ids arrive as string arrays rather than ints, so parsing them is left
		/// to the implementation; ReOrderModerators takes the same shape.
		/// </summary>
		void ReOrderBoards(string[] ids,string[] sortids,Connection conn);

		void ModifyBoard(int id,string name,int categoryid,int parentid,string desc,
										string icon,string announcement, 
										bool hidden,bool horizontal,int columns,Connection conn);
		
		DataTable GetToppedTopics(Connection conn);

		IDataReader GetTopicById(int id,Connection conn);


		#endregion

		void AddCategory(string name, string desc,bool horizontal,bool visible,int columns,Connection conn);
        
		DataTable GetCategoryList(string condition,string sortby,Connection conn);
        
		void DeleteCategory(int id,Connection conn);
        
		void UpdateCategory(int id, string name, string desc,bool horizontal,bool visible,int sortid,int columns,Connection conn);
        
		int GetCategoryBoards(int categoryid,Connection conn);
		
		DataTable GetMemberById(int uid,Connection conn);

		DataTable GetMemberByUsername(string username,Connection conn);

		DataTable GetOnlineList(Connection conn);

		DataTable GetGroupList(Connection conn);

		/// <summary>
		/// The address is passed as a long here, while RegisterUser takes its ip as a string, so
		/// callers must convert before checking.
		/// </summary>
		bool DeniedIp(long ip,Connection conn);

		int RegisterUser(string username,string password,bool sex,string email,int credit,bool activated,string ip,string loginquestion,string loginanswer,MemberInfo info,Connection conn);

		bool ExistsUser(string username,Connection conn);

		DataTable GetLinkList(Connection conn);

		DataTable GetBoardSubjectList(Connection conn);

		IDataReader GetSubjectById(int id,Connection conn);

		DataTable GetBoardSubjectListByBoardId(int boardid,Connection conn);

		void AddSubject(int boardid,string name,string desc,Connection conn);

		void DeleteSubject(int id,Connection conn);

		void UpdateSubject(int id,string name,string desc,Connection conn);
		
		
	
		/// <summary>
		/// These four date helpers take and return strings and need no Connection, so they can be
		/// used before any connection is opened.
		/// </summary>
		string DateVar(string s);

		string Now();

		string DateAdd(string unit,int number,string datetimeValue);

		string DateDiff(string unit,string datetimeValue1,string datetimeValue2);

		DataTable GetBoardModeratorListByBoardId(int boardid,Connection conn);
		       
		void DeleteModerator(int id,Connection conn);
		
		/// <summary>
		/// A single call adds every listed username as a moderator of one board, all with the same
		/// exprity value.
		/// </summary>
		void AddModerator(string[] usernames,
						 int boardid,
						 string exprity,
						 Connection conn);

		void ReOrderModerators(string[] ids,string[] sortids,Connection conn);

		DataTable GetAttachByReplyId(int replyid,Connection conn);

		int DeleteAttachById(int id,Connection conn);

		/// <summary>
		/// The new reply's id comes back through the out parameter, and the attachment and vote ids
		/// are each passed as one string.
		/// </summary>
		void SaveAsNewReply(int topicid,int boardid,string title,string content,int uid,string author,string userip,int tag,string attachids,string voteids,out int replyid,Connection conn);

		/// <summary>
		/// Both the new topic id and a reply id come back through out parameters.
		/// </summary>
		void SaveAsNewTopic(int boardid,
										 string title,
										 string content,
										 int uid,
										 string author,
										 string userip,
										 int tag,
										 int browserequire,
										 int price,
										 int iconid,
										 int subjectid,
										string attachids,
										string voteids,
										out int topicid,
										out int replyid,
										Connection conn);

		void ModifyTopic(int replyid,int topicid,int boardid,string title,string content,
											string attachids,string voteids,int tag, int browserequire,int price,int iconid,int subjectid,
											Connection conn);

		void ModifyReply(int replyid,
			int topicid,
			int boardid,
			string content,
			string attachids,
			string voteids,
			int tag,
			Connection conn);
		
	

	}
}
