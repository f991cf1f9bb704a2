/*
 * Implements a logged-in user's private message box as one page: inbox, sent and unread-sent
 * folders, composing, replying and reading a single message. A POST deletes or sends messages and
 * then redirects back to the referrer. A GET picks a view from the AC query value, and each view
 * fills page variables that Output renders. The shared Pager holds the paging state: each folder
 * view reads Total and page figures from it, and Page_Load then tags it with the command and
 * publishes it as AjaxXML. GetTopicByID writes its HTML directly and ends the response, so it
 * skips that final rendering step.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DalroNia.Provider;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using System.Data.SqlClient;
using System.Data;

public class _Message : Main
{
    /// <summary>
    /// Created in the constructor and shared by the folder views and the final AjaxXML output in
    /// Page_Load.
    /// </summary>
    private Pager messagePager;

    public _Message()
    {
        messagePager = new Pager();
    }

    private void Page_Load(object sender, EventArgs e)
    {
        if (IsPost)
        {
            string msgIDs = Post("MsgIDs");
            string token = Post("Token");

            // Deletion runs only for a non-empty numeric list, because msgIDs is placed verbatim
            // inside the IN clause.
            if (msgIDs != "" && Text.IsNumericList(msgIDs))
            {
                if (UserHandler.OperationToken(user, "Message_Remove_In") == token)
                    conn.ExecuteNonQuery("Delete From [<@'@>Message] where RecipientId=" + user.UID + " and Id IN (" + msgIDs + ")");
                if (UserHandler.OperationToken(user, "Message_Remove_Out") == token)
                    conn.ExecuteNonQuery("Delete From [<@'@>Message] where SenderId=" + user.UID + " and Id IN (" + msgIDs + ")");
                if (UserHandler.OperationToken(user, "Message_Remove_Waiting") == token)
                    conn.ExecuteNonQuery("Delete From [<@'@>Message] where SenderId=" + user.UID + " and Readed=0 and Id IN (" + msgIDs + ")");
            }

            // The same Token field also authorises sending, so a single post can carry either a
            // delete or a send.
            if (UserHandler.OperationToken(user, "Message_Send") == token)
            {
                // Bit 8 of the verifier's EnabledCode switches on code verification for messages;
                // GetUser and ReplyMsg read the same bit to decide whether to show the code field.
                if ((Settings.Verifier.EnabledCode & 8) != 0)
                    Verify();
                UserHandler.SendMessage(user, Post("RecipientUsername"), Post("Title"), Post("Content"), conn);
                Prompt("Message_SendSuccessful", null, "Message_NormalSend", "?AC=ShowSentMsg", false);
            }
            Response.Redirect(Fetch.Referrer);
            return;
        }
        else
        {
            // Reached on GET only: records that the user is in the message box, then dispatches on
            // AC, with any unknown or missing value falling back to the inbox.
            OnlineHandler.TraceUserStatus(user, "messagebox", -1, conn);
            AddStep("Error", "Error_InvalidRequest");
            AddStep("Verify_PageToken", "Verify_PageToken_Desc");
            Using("_Message.Event.js");
            string AC = Get("AC");
            switch (AC)
            {
                case "ShowSentMsg":
                    ShowSentMsg();
                    break;
                case "ShowWaitingMsg":
                    ShowWaitingMsg();
                    break;
                case "GetUser":
                    GetUser();
                    break;
                case "ReplyMsg":
                    ReplyMsg();
                    break;
                case "GetTopicByID":
                    GetTopicByID();
                    break;
                case "ShowMsg":
                default:
                    ShowMsg();
                    break;
            }
            // Runs after the chosen view so the pager carries both its page figures and the
            // command that produced them.
            messagePager.SetItem("command", AC);
            Set("AjaxXML", messagePager.ToString());
            Output();
        }
    }

    private void ShowMsg()
    {
        DataTable dt;
        string sql;
        // The shared FROM/WHERE fragment is reused by the count, the page query and the paging
        // subquery, so all three see the same rows.
        string condition = " from [<@'@>Message] where RecipientId=" + user.UID + " AND RecipientDeleted=0";

        // The count query runs only when GetTotal returns false; Calculate then needs Total to
        // derive Per, CurrentPage and PreviousRecords.
        if (!messagePager.GetTotal())
            messagePager.Total = (int)conn.ExecuteScalar("select count(Id)" + condition);

        messagePager.Calculate();
        // Bodies longer than 20 characters are cut to 20 plus an ellipsis entity; for example, a
        // 25-character body becomes its first 20 characters followed by "&#8230;".
        sql = "Select Top " + messagePager.Per + " Id,SenderId as UID,SenderName as Username,SendTime,Title,CASE when len(Body)>20 THEN LEFT(Body, 20)+'&#8230;' ELSE Body end as Content,Readed, 0 as Status" + condition;
        // Keyset paging: beyond page one, only Ids below the smallest of the first PreviousRecords
        // Ids (newest first) are taken. With PreviousRecords 20 and Per 10, this returns the 21st
        // to 30th newest messages.
        if (messagePager.CurrentPage > 1)
            sql += " and Id<(Select Min(Id) from (Select Top " + messagePager.PreviousRecords + " Id" + condition + " order by Id DESC) table1)";
        sql += " order by Id DESC";

        dt = conn.ExecuteQuery(sql);
        this.FillMessageEntities(dt);
        Set("Retrieved", true);
        Set("MessageFolder", "IN");
        AddStep("Message_Inbox", "Message_Inbox_Desc");
        Set("Token", UserHandler.OperationToken(user, "Message_Remove_In"));
    }

    private void ShowSentMsg()
    {
        DataTable dt;
        string sql;
        // Same query shape as the inbox, but keyed on the sender and showing the recipient as UID
        // and Username.
        string condition = " from [<@'@>Message] where SenderId=" + user.UID + " AND SenderDeleted=0";

        if (!messagePager.GetTotal())
            messagePager.Total = (int)conn.ExecuteScalar("select count(Id)" + condition);

        messagePager.Calculate();
        sql = "Select Top " + messagePager.Per + " Id,RecipientId as UID,RecipientName as Username,SendTime,Title,CASE when len(Body)>20 THEN LEFT(Body, 20)+'&#8230;' ELSE Body end as Content,Readed, 0 as Status" + condition;
        if (messagePager.CurrentPage > 1)
            sql += " and Id<(Select Min(Id) from (Select Top " + messagePager.PreviousRecords + " Id" + condition + " order by Id DESC) table1)";
        sql += " order by Id DESC";

        dt = conn.ExecuteQuery(sql);
        this.FillMessageEntities(dt);
        Set("Retrieved", false);
        Set("MessageFolder", "OUT");
        AddStep("Message_Sentbox", "Message_Sentbox_Desc");
        Set("Token", UserHandler.OperationToken(user, "Message_Remove_Out"));
    }

    private void ShowWaitingMsg()
    {
        DataTable dt;
        string sql;
        // Limits the sent folder to messages the recipient has not read yet.
        string condition = " from [<@'@>Message] where SenderId=" + user.UID + " and Readed=0 AND SenderDeleted=0";

        if (!messagePager.GetTotal())
            messagePager.Total = (int)conn.ExecuteScalar("select count(Id)" + condition);

        messagePager.Calculate();
        sql = "Select Top " + messagePager.Per + " Id,RecipientId as UID,RecipientName as Username,SendTime,Title,CASE when len(Body)>20 THEN LEFT(Body, 20)+'&#8230;' ELSE Body end as Content,Readed, 0 as Status" + condition;
        if (messagePager.CurrentPage > 1)
            sql += " and Id<(Select Min(Id) from (Select Top " + messagePager.PreviousRecords + " Id" + condition + " order by Id DESC) table1)";
        sql += " order by Id DESC";

        dt = conn.ExecuteQuery(sql);
        this.FillMessageEntities(dt);
        Set("Retrieved", true);
        // Waiting is set on top of the sent folder's OUT value so the view can tell this list
        // apart.
        Set("Waiting", true);
        Set("MessageFolder", "OUT");
        AddStep("Message_Waiting", "Message_Waiting_Desc");
        Set("Token", UserHandler.OperationToken(user, "Message_Remove_Waiting"));
    }

    private void FillMessageEntities(DataTable dt)
    {
        // Builds one Message per row; an empty table yields an empty array rather than null.
        Message[] messages = new Message[dt.Rows.Count];
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i] = new Message(dt.Rows[i]);
        }
        Set("Messages", messages);
    }

    private void GetUser()
    {
        string strUser = Get("userName");
        // The local user shadows the page's user field, so the current user is reached through
        // this.user below.
        User user;
        // A numeric userName is treated as a UID. RecipientUID is then filled with that member's
        // Username, and choosing oneself triggers the cannot-send prompt.
        if (Text.IsNumeric(strUser))
        {
            user = new User(int.Parse(strUser), conn);
            if (user.UID == this.user.UID)
                Prompt("Message_CannotSendToYou");
            Set("RecipientUID", user.Username);
        }
        CheckAction(this.user.NormalPermission.AllowSendMessage);
        Set("Friends", conn.ExecuteQuery("SELECT FriendId AS FriendUID,Username AS FriendUsername FROM [<@'@>Friend] f INNER JOIN [<@'@>Member] m ON m.UID=f.FriendId WHERE f.UID=" + this.user.UID).Rows);
        // Recent contacts are the ten distinct recipients this user has sent to, in whatever order
        // the query returns them.
        Set("RecentContacts", conn.ExecuteQuery("SELECT DISTINCT TOP 10 RecipientId,RecipientName FROM [<@'@>Message] WHERE SenderId=" + this.user.UID).Rows);
        Set("TipInfo", conn.ExecuteQuery("SELECT Personal AS TabOptions FROM [<@'@>Member] WHERE UID=" + this.user.UID).Rows);
        Set("Compose", true);
        Set("MessageFolder", "NEW");
        AddStep("Message_Write", "Message_Write_Desc");
        Set("VerifyCode", (Settings.Verifier.EnabledCode & 8) != 0);
        Set("Token", UserHandler.OperationToken(this.user, "Message_Send"));
    }

    private void ReplyMsg()
    {
        int msgID = GetInt("MsgID");
        string recipient = "";
        string title = "";
        string content = "";

        IDataReader reader = conn.ExecuteReader("SELECT SenderName,Title,Body FROM [<@'@>Message] WHERE Id=" + msgID.ToString() + " AND (RecipientId=" + user.UID + " OR SenderId=" + user.UID + ")");
        // The WHERE clause matches only messages the current user sent or received. When no row
        // matches, recipient, title and content stay empty.
        if (reader.Read())
        {
            recipient = reader["SenderName"].ToString();
            title = reader["Title"].ToString();
            content = reader["Body"].ToString();
        }
        // Earlier quote blocks are removed (non-greedy, case-insensitive, across line breaks) so
        // the reply quotes only the latest message body.
        content = Regex.Replace(content, @"\[quote\][\s\S]*?\[/quote\]", "", RegexOptions.IgnoreCase);
        reader.Close();

        Set("RecipientUID", recipient);
        // Adds the prefix only once: "Hello" becomes "Re:Hello", while "Re:Hello" is kept as is.
        Set("Title", title.StartsWith("Re:") ? title : "Re:" + title);
        Set("Content", "[quote]" + content + "[/quote]");
        CheckAction(user.NormalPermission.AllowSendMessage);
        Set("Compose", true);
        Set("MessageFolder", "NEW");
        AddStep("Message_Reply", "");
        Set("VerifyCode", (Settings.Verifier.EnabledCode & 8) != 0);
        Set("Token", UserHandler.OperationToken(user, "Message_Send"));
    }

    private void GetTopicByID()
    {
        string id = Get("TopicID");
        string html = "";

        if (Text.IsNumeric(id))
        {
            string condition = " Id=" + id + " AND (RecipientId=" + user.UID + " OR SenderId=" + user.UID + ")";
            DataTable dt = conn.ExecuteQuery("Select Body,SenderId FROM [<@'@>Message] WHERE" + condition);
            if (dt.Rows.Count > 0)
            {
                // Only the recipient's copy is marked read; a sender viewing their own message
                // leaves the Readed flag unchanged.
                conn.ExecuteNonQuery("UPDATE [<@'@>Message] SET Readed=1 WHERE Id=" + id + " AND RecipientId=" + user.UID);
                html = new Ubb().Ubb2Html(dt.Rows[0][0].ToString());
                // The reply link is offered only when the current user did not send the message.
                if (user.UID != (int)dt.Rows[0][1])
                    html = "<div class=\"reply\"><a href=\"?AC=ReplyMsg&amp;MsgID=" + id + "\">Reply</a></div>" + html;
            }
            else
                html = "Error_MessageMissing";
        }
        else
            html = "Error_InvalidParameter";

        // Closes the connection, drops the cached new-message data and ends the response, so the
        // rest of Page_Load does not render the page for this command.
        conn.Close();
        CacheProvider.Remove(CacheKey.NewMessages);
        Response.Write(html);
        Response.End();
    }

    protected override void OnInit(EventArgs e)
    {
        // Login is required before the Load handler is wired, so Page_Load always runs with an
        // authenticated user.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
