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
    private Pager pager1;

    public _Message()
    {
        pager1 = new Pager();
    }

    private void Page_Load(object sender, EventArgs e)
    {
        if (IsPost)
        {
            string msgIDs = Post("MsgIDs");
            string token = Post("Token");

            if (msgIDs != "" && Text.IsNumericList(msgIDs))
            {
                if (UserHandler.OperationToken(user, "Message_Remove_In") == token)
                    conn.ExecuteNonQuery("Delete From Message where receiveruid=" + user.UID + " and AutoID IN (" + msgIDs + ")");
                if (UserHandler.OperationToken(user, "Message_Remove_Out") == token)
                    conn.ExecuteNonQuery("Delete From Message where senderuid=" + user.UID + " and AutoID IN (" + msgIDs + ")");
                if (UserHandler.OperationToken(user, "Message_Remove_Waiting") == token)
                    conn.ExecuteNonQuery("Delete From Message where senderuid=" + user.UID + " and sent=0 and AutoID IN (" + msgIDs + ")");
            }

            if (UserHandler.OperationToken(user, "Message_Send") == token)
            {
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
            pager1.SetItem("command", AC);
            Set("AjaxXML", pager1.ToString());
            Output();
        }
    }

    private void ShowMsg()
    {
        DataTable dt;
        string sql;
        string condition = " from Message where receiverUID=" + user.UID + " AND Deleted=0";

        if (!pager1.GetTotal())
            pager1.Total = (int)conn.ExecuteScalar("select count(AutoID)" + condition);

        pager1.Calculate();
        sql = "Select Top " + pager1.Per + " AutoID,SenderUID as UID,SenderUserName as Username,SendTime as Time,Title,CASE when len(content)>20 THEN LEFT(content, 20)+'&#8230;' ELSE content end as Content,Type, 0 as Status" + condition;
        if (pager1.CurrentPage > 1)
            sql += " and AutoID<(Select Min(AutoID) from (Select Top " + pager1.PreviousRecords + " AutoID" + condition + " order by AutoID DESC) table1)";
        sql += " order by AutoID DESC";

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
        string condition = " from Message where SenderUID=" + user.UID + " AND Deleted=0";

        if (!pager1.GetTotal())
            pager1.Total = (int)conn.ExecuteScalar("select count(AutoID)" + condition);

        pager1.Calculate();
        sql = "Select Top " + pager1.Per + " AutoID,ReceiverUID as UID,ReceiverUserName as Username,SendTime as Time,Title,CASE when len(content)>20 THEN LEFT(content, 20)+'&#8230;' ELSE content end as Content,Type, 0 as Status, Sent" + condition;
        if (pager1.CurrentPage > 1)
            sql += " and AutoID<(Select Min(AutoID) from (Select Top " + pager1.PreviousRecords + " AutoID" + condition + " order by AutoID DESC) table1)";
        sql += " order by AutoID DESC";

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
        string condition = " from Message where SenderUID=" + user.UID + " and len(ReminderTime)>0 and sent=0 AND Deleted=0";

        if (!pager1.GetTotal())
            pager1.Total = (int)conn.ExecuteScalar("select count(AutoID)" + condition);

        pager1.Calculate();
        sql = "Select Top " + pager1.Per + " AutoID,ReceiverUID as UID,ReceiverUserName as Username,SendTime as Time,Title,CASE when len(content)>20 THEN LEFT(content, 20)+'&#8230;' ELSE content end as Content,Type, 0 as Status,Remindertime" + condition;
        if (pager1.CurrentPage > 1)
            sql += " and AutoID<(Select Min(AutoID) from (Select Top " + pager1.PreviousRecords + " AutoID" + condition + " order by AutoID DESC) table1)";
        sql += " order by AutoID DESC";

        dt = conn.ExecuteQuery(sql);
        this.FillMessageEntities(dt);
        Set("Retrieved", true);
        Set("Waiting", true);
        Set("MessageFolder", "OUT");
        AddStep("Message_Waiting", "Message_Waiting_Desc");
        Set("Token", UserHandler.OperationToken(user, "Message_Remove_Waiting"));
    }

    private void FillMessageEntities(DataTable dt)
    {
        Message[] messages = new Message[dt.Rows.Count];
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i] = new Message(dt.Rows[i]);
        }
        Set("Messages", (object[])messages);
    }

    private void GetUser()
    {
        string strUser = Get("userName");
        User user;
        if (Text.IsNumeric(strUser))
        {
            user = new User(int.Parse(strUser), conn);
            if (user.UID == this.user.UID)
                Prompt("Message_CannotSendToYou");
            Set("RecipientUID", user.Username);
        }
        CheckAction(this.user.NormalPermission.AllowSendMessage);
        Set("Friends", conn.ExecuteQuery("SELECT FriendUID,FriendUsername FROM Friends WHERE UID=" + this.user.UID).Rows);
        Set("RecentContacts", conn.ExecuteQuery("SELECT DISTINCT TOP 10 ReceiverUID,ReceiverUserName FROM Message WHERE SenderUID=" + this.user.UID).Rows);
        Set("TipInfo", conn.ExecuteQuery("SELECT TabOptions FROM [Table] WHERE UID=" + this.user.UID).Rows);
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

        IDataReader reader = conn.ExecuteReader("SELECT SenderUserName,Title,Content FROM Message WHERE AutoID=" + msgID.ToString() + " AND (ReceiverUID=" + user.UID + " OR SenderUID=" + user.UID + ")");
        if (reader.Read())
        {
            recipient = reader["SenderUserName"].ToString();
            title = reader["Title"].ToString();
            content = reader["Content"].ToString();
        }
        content = Regex.Replace(content, @"\[quote\][\s\S]*?\[/quote\]", "", RegexOptions.IgnoreCase);
        reader.Close();

        Set("RecipientUID", recipient);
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
            string condition = " AutoID=" + id + " AND (ReceiverUID=" + user.UID + " OR SenderUID=" + user.UID + ")";
            DataTable dt = conn.ExecuteQuery("Select content,senderuid FROM Message WHERE" + condition);
            if (dt.Rows.Count > 0)
            {
                conn.ExecuteNonQuery("UPDATE Message SET IsRead=1 WHERE AutoID=" + id + " AND ReceiverUID=" + user.UID);
                html = new Ubb().Ubb2Html(dt.Rows[0][0].ToString());
                if (user.UID != (int)dt.Rows[0][1])
                    html = "<div class=\"reply\"><a href=\"?AC=ReplyMsg&amp;MsgID=" + id + "\">Reply</a></div>" + html;
            }
            else
                html = "Error_MessageMissing";
        }
        else
            html = "Error_InvalidParameter";

        conn.Close();
        CacheProvider.Remove("Message:");
        Response.Write(html);
        Response.End();
    }

    protected override void OnInit(EventArgs e)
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
