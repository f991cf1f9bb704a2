/*
 * Lets a logged-in member move some of one credit to another member. A GET renders the form: it
 * stores the member's credits, minus Credit_Point, under HistoryMember and builds a breadcrumb
 * trail. A POST runs Process, which checks the operating password, the amount and the recipient.
 * It then debits amount plus tax from the sender, credits the amount to the recipient and records
 * the transaction. Both paths use the shared user and conn, and OnInit requires login first.
 */
using System;
using System.Data;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DalroNia.Kernel;
using DalroNia.Kernel.Handlers;
using DalroNia.Global.Localization;
using DalroNia.Kernel.Entity;
using DalroNia.Kernel.DALFactory;
using DalroNia.Provider;
using static DalroNia.Kernel.DALFactory.DataAccess;
public class _Transfer : Main
{
    private void Page_Load(object sender, EventArgs e)
    {
        // A GET builds the form; any other method is treated as a submitted transfer.
        if (IsGet)
        {
            Using(App.Transfer);
            InitialPage();
            Output();
        }
        else
        {
            Process();
        }
    }
    private void InitialPage()
    {            
        DataTable dt = DataService.GetMemberById(user.UID, conn);
        Member historyMember = new Member(dt.Rows[0], conn);
        // Drops Credit_Point from the credits handed to the form, so the form does not list it.
        historyMember.Credits.Remove(historyMember.Credits["Credit_Point"]);
        Set("HistoryMember", historyMember);
        AddStep(Lang.UserCenter, "UserCenter.aspx");
        AddStep(Lang.TransferOrCollect, "");
        AddStep(Lang.ToTransfer, "?call=Transfer");
    }	
    private void Process()
    {
        string password = Post("password");
        if (password == "")
        {
            Prompt(Lang.IncorrectOperatingPassWord);
        }
        // The stored password is compared with the MD5 hash of the submitted one.
        if (Text.MD5(password) != user.Password)
        {
            Prompt(Lang.WrongOperatingPassWord);
        }
        string value = Post("money");
        if (!Text.IsNumeric(value))
        {
            Prompt(Lang.InvalidValueFormat);
        }
        int amount = int.Parse(value);
        // Rejects zero and negative amounts after the numeric check above.
        if (amount < 1)
        {
            Prompt(Lang.InvalidValue);
        }
        string postUsername = Post("username");
        if (postUsername == "")
        {
            Prompt(Lang.InvalidTargetName);
        }
        User targetUser = new User(postUsername, conn);
        // A UID below 1 means the username matched no member.
        if (targetUser.UID < 1)
        {
            Prompt(Lang.UserNotFound + postUsername + " . ");
        }
        if (user.UID == targetUser.UID)
        {
            Prompt(Lang.NoTransferToSelf);
        }
        DataTable dataTable = DataService.GetMemberById(user.UID, conn);
        Member member = new Member(dataTable.Rows[0], conn);
        // The posted para value is the key that picks which credit moves.
        Credit credit = member.Credits[Post("para")];
        // Tax is charged to the sender on top of the amount. If GetTax returns 5 for 100, the
        // sender needs and loses 105 while the recipient gains 100.
        int tax = TransactionHandler.GetTax(TradeItem.Transfer, amount);
        // Checks twice: first the balance loaded above, then an UPDATE whose WHERE clause needs
        // the balance to still cover amount plus tax. Zero affected rows means no debit took
        // place, and the same insufficient-balance prompt is shown.
        if (amount + tax > credit.Value || conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET " + credit.Field + "=" + credit.Field + "-" + (amount + tax) + " WHERE UID=" + user.UID.ToString() + " AND " + credit.Field + ">=" + (amount + tax)) == 0)
        {
            Prompt(Lang.AttemptedToTransfer + credit.Name + " " + amount + credit.Unit + App.CostTransferTax + tax + credit.Unit + App.InTotal + (amount + tax) + credit.Unit + Lang.ButBalance + credit.Name + " " + credit.Value + credit.Unit);
        }
        // The recipient receives only the amount, without tax, after the sender's debit.
        conn.ExecuteNonQuery("UPDATE [<@'@>Member] SET " + credit.Field + "=" + credit.Field + "+" + amount + " WHERE UID=" + targetUser.UID.ToString());
        // Records sender, recipient, amount and tax together; the description is assembled from
        // App text fragments.
        TransactionHandler.Record(TradeItem.Transfer, 0, App.TransferTransactionFlag + user.Username + App.TransferTransactionConfirmed + amount + credit.Unit + credit.Name + App.TransferredTo + targetUser.Username + App.TransferTransactionFlag, user.Username, user.UID, targetUser.Username, targetUser.UID, amount, tax, conn);

        string transactionMessage = App.TransferTransactionApplied + amount + credit.Unit + credit.Name + App.TransferredTo + postUsername + App.CostTransferTax + tax + credit.Unit + App.TransferTheRequest;
        Prompt(transactionMessage, null, App.TransferSubmitted, null, false);
    }
    protected override void OnInit(EventArgs e)
    {
        // Login is required before Page_Load is attached, since both paths read user.
        UtilityHandler.RequireLogin();
        InitializeComponent();
        base.OnInit(e);
    }
    private void InitializeComponent()
    {
        this.Load += new EventHandler(Page_Load);
    }
}
