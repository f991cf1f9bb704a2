/*
 * Expands each [VOTE=n] marker, matched without regard to case, into HTML rendered from the user's
 * vote_show template. ParseAll applies only this pass.
 */
using System;
using System.Text.RegularExpressions;
using Antlr.StringTemplate;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

namespace DalroNia.Kernel.Entity
{
	public class Parser
	{
		private Connection Conn;
		private User User;
		
		public Parser(User user, Connection conn)
		{
			User = user;
			Conn = conn;
		}
		
		
		public string ParseAll(string content)
		{
			string html;
			
			// 解析投票
			html = ParseVote(content);

			return html;
		}

		public string ParseVote(string content)
		{
			return Regex.Replace(content, @"\[VOTE=(\d+)\]", new MatchEvaluator(_InnerParseVote), RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}

		private string _InnerParseVote(Match m)
		{
			int id;
			// An id too large for Int32, or an id with no vote found, replaces the tag with an
			// empty string, so the marker is removed.
			if (!Int32.TryParse(m.Groups[1].Value, out id))
			{
				return "";
			}

			Vote vote = UtilityHandler.GetVote(id, Conn);
			if (vote == null)
			{
				return "";
			}

			// 模板文件
			StringTemplateGroup group = UtilityHandler.GetTemplateGroup(User.personal.Template);
			StringTemplate st = group.GetInstanceOf(V.Template.vote_show);
			st.SetAttribute(V.Template.vote_show_vote, vote);
			st.SetAttribute(V.Template.vote_show_type, vote.Type);
			// The poll token is built from the user and the operation name joined with the vote
			// id.
			st.SetAttribute(V.Template.vote_show_poll, UserHandler.OperationToken(User, V.Operation.vote_show_poll + vote.Id));

			return st.ToString();
		}
	}
}
