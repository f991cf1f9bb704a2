/*
 * Records votes and lists voters. A POST from a logged-in user is checked, in order, against an
 * operation token, the vote's existence, its credit requirement, its expiry and the voter list.
 * Each chosen option then adds one to its ticket count, the user's UID is appended to Vote.Users,
 * the vote is saved, and credits are calculated. A GET with verify=verify writes a plain HTML list
 * of voter profile links for the vote in "view".
 */
using System;
using System.Data;
using DalroNia.Kernel;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;

public class _Vote : Main
{
    /// <summary>
    /// Holds the posted voteid, which also forms part of the operation-token key.
    /// </summary>
    private string postedVoteId = null;

    protected override void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
    }

    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
    
    private void Page_Load(object Sender, EventArgs e)
    {
        if(IsPost)
        {
            string Result = null;
            string[] Tickets;
            int i;
            Vote Vote;

            UtilityHandler.RequireLogin();

            postedVoteId = Post("voteid");

            // The expected token is built from the user and "vote" plus the vote id, so a token
            // issued for one vote does not match another.
            if(UserHandler.OperationToken(user, "vote" + postedVoteId) != Post("token"))
            {
                Prompt("Invalid operation token.");

                return;
            }
            
            // The loop body always returns, so it runs at most once and acts as an if.
            while((Result = Post("vote")) == "")
            {
                Prompt("You have not submitted anything.");
                
                return;
            }
            
            Tickets = Result.Split(',');
            
            // int.Parse throws if voteid is not an integer; the token comparison has already run
            // by then.
            Vote = UtilityHandler.GetVote(int.Parse(postedVoteId), conn);
            
            if(Vote == null)
            {
                Prompt("The vote you are participating in does not exist.");
                
                return;
            }
            
            // A Require of zero or less means no credits are needed.
            if(Vote.Require > 0 && user.Credit0 < Vote.Require)
            {
                Prompt("You need to have " + Credits[0].Name + " " + Vote.Require + Credits[0].Unit + " to vote, but now you have " + user.Credit0 + Credits[0].Unit);
                
                return;
            }
            
            // Expirty counts days from AddTime, and zero or less means no deadline; with 7, voting
            // closes 7 days after AddTime.
            if(Vote.Expirty > 0)
            {
                DateTime ExpirtyTime = Vote.AddTime.AddDays(Vote.Expirty);
                if(ExpirtyTime < DateTime.Now)
                {
                    Prompt("This vote has passed the deadline.");
                    
                    return;
                }
            }
            
            // Vote.Users stores each UID followed by '>', such as "12>40>". Prefixing '>' gives
            // ">12>40>", so searching ">40>" matches whole ids and not 140.
            string T = ">" + Vote.Users;
            
            if(T.IndexOf(">" + user.UID + ">") > -1)
            {
                Prompt("You have already voted, and may not vote again.");
                
                return;
            }
            
            int[] Choices = new int[Tickets.Length];
            
            for(i = 0; i < Tickets.Length; i++)
            {
                int Choice;
                
                // Each ticket must parse as an integer inside Tickets' range and must not repeat
                // an earlier choice. Array.IndexOf scans only the first i slots because unfilled
                // slots hold zero; "1,1" fails on its second entry.
                if(!Int32.TryParse(Tickets[i], out Choice) || Choice < 0 || Choice >= Vote.Tickets.Length || Array.IndexOf(Choices, Choice, 0, i) > -1)
                {
                    Prompt("Invalid voting option.");
                    
                    return;
                }
                
                Choices[i] = Choice;
            }
            
            // Counts change only after every choice has passed, so an invalid option leaves the
            // vote untouched.
            for(i = 0; i < Choices.Length; i++)
            {
                Vote.Tickets[Choices[i]] ++;
            }
            
            Vote.Users = Vote.Users + user.UID + ">";
            UtilityHandler.SaveVote(Vote, conn);
            
            UserHandler.CalculateCredits(user.UID, DalroNia.Kernel.Action.Vote, conn);

            Prompt("Voting success.", "Click here to return to previous page", "Return to " + Fetch.Referrer, Fetch.Referrer, false);
        }
        else
        {
            if(Get("verify") == "verify")
            {
                ShowVoters();
                
                return;
            }
        }
    }

    private void ShowVoters()
    {
        string voteIdText = Get("view");

        Vote Vote;

        if(!Text.IsNumeric(voteIdText))
        {
            Respond("The vote ID is invalid");
            return;
        }

        Vote = UtilityHandler.GetVote(int.Parse(voteIdText), conn);
        if(Vote == null)
        {
            Respond("The Vote does not exist");
            return;
        }

        // The '>' separators become commas for the IN list, so "12>40>" gives "12,40".
        DataTable Dt = conn.ExecuteQuery("SELECT UID, Username FROM [<@'@>Member] WHERE UID IN (" + Vote.Users.TrimEnd('>').Replace('>', ',') + ") ORDER BY UID");
        string Str = "";
        foreach(DataRow Dr in Dt.Rows)
        {
            if(Str == "")
                Str = "<a href=\"" + Url("info.profile.aspx?id=" + Dr["UID"].ToString()) + "\">" + Text.HtmlEncode(Dr["Username"].ToString()) + "</a>";
            else
                Str += ", <a href=\"" + Url("info.profile.aspx?id=" + Dr["UID"].ToString()) + "\">" + Text.HtmlEncode(Dr["Username"].ToString()) + "</a>";
        }

        // An empty string means no member rows were found for the stored ids.
        switch(Str)
        {
            case "":
                Str = "No one has voted yet.";
                break; 
        }

        Respond(Str);
    }

    /// <summary>
    /// Writes the HTML straight to the response and ends it, without rendering a template.
    /// </summary>
    private void Respond(string html)
    {
        Response.Write(html);
        Response.End();
    }
}
