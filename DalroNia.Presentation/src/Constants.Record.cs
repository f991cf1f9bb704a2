/*
 * Supplies the transaction-record page with its template name, request keys, sort values and the
 * SQL fragments it joins to list and hide records. Buy and transfer-out records are matched on
 * BuyerId, sell and transfer-in on SellerId, and Item=0 separates transfers from purchases. Hiding
 * sets a per-side flag and does not delete the row, and listings filter on that flag, so a record
 * one side hides stays visible to the other. TotalParamPattern removes "total=N" and a following
 * "&" from the return address, so "?sort=buy&total=35&page=2" becomes "?sort=buy&page=2".
 */
namespace DalroNia.Kernel
{
    /// <summary>
    /// 交易记录 (record.aspx) 的模板名
    /// </summary>
    public static class SpecificFile
    {
        public const string RecordTemplate = "record";
    }

    /// <summary>
    /// 交易记录 (record.aspx) 的 SQL 片段
    /// </summary>
    public static class NonQuery
    {
        /// <summary>隐藏转出记录：… + 编号列表 + HideTransferOutHidden + "0" + HideTransferOutOwner + UID</summary>
        public const string HideTransferOutSql = "UPDATE [<@'@>Transaction] SET DeletedByBuyer=1 WHERE Id IN(";
        /// <summary>记录总数：… + 条件</summary>
        public const string CountSql = "SELECT COUNT(*) FROM [<@'@>Transaction] WHERE ";
    }

    /// <summary>
    /// 交易记录 (record.aspx) 的请求键、取值、模板属性名、文字与 SQL 片段。
    /// 分类 sort：buy 购买 (默认)、sell 出售、transferout 转出、transferin 转入 (Item=0 为转账)
    /// </summary>
    public static class SpecificString
    {
        /// <summary>请求键：分类 (GET、POST、分页链接)，隐藏的编号列表 (POST)</summary>
        public const string SortQueryKey = "sort";
        /// <summary>
        /// All three sort keys are "sort", so the same value is read from the query string, the
        /// form and the pager links.
        /// </summary>
        public const string SortFormKey = "sort";
        public const string SortPagerKey = "sort";
        /// <summary>
        /// The ids form value is the list placed inside "Id IN(...)" by the hide statements.
        /// </summary>
        public const string IdsFormKey = "ids";
        /// <summary>隐藏后转回来源页时去掉 total 参数</summary>
        public const string TotalParamPattern = @"(?<=[?&])total=\d*&?";

        /// <summary>分类取值</summary>
        public const string HideSell = "sell";
        /// <summary>
        /// No hide or list value exists for buy. Buy is the default sort, and the sell, transferout
        /// and transferin values match the sort query values.
        /// </summary>
        public const string HideTransferOut = "transferout";
        public const string HideTransferIn = "transferin";
        public const string ListSell = "sell";
        public const string ListTransferOut = "transferout";
        public const string ListTransferIn = "transferin";

        /// <summary>隐藏：… WHERE Id IN(列表) AND 隐藏标记=0 AND 本人编号</summary>
        public const string HideBuySql = "UPDATE [<@'@>Transaction] SET DeletedByBuyer=1 WHERE Id IN(";
        /// <summary>
        /// HideBuySql + "3,4" + HideBuyHidden + "0" + HideBuyOwner + "42" gives "...WHERE Id
        /// IN(3,4) AND DeletedByBuyer=0 AND BuyerId=42". Only the user's own rows that are not yet
        /// hidden change.
        /// </summary>
        public const string HideBuyHidden = ") AND DeletedByBuyer=";
        public const string HideBuyOwner = " AND BuyerId=";
        public const string HideSellSql = "UPDATE [<@'@>Transaction] SET DeletedBySeller=1 WHERE Id IN(";
        public const string HideSellHidden = ") AND DeletedBySeller=";
        public const string HideSellOwner = " AND SellerId=";
        /// <summary>
        /// The hide statements do not test Item, so transfer-out hiding uses the same buyer flag
        /// and owner column as buy hiding, and the id list alone chooses the rows.
        /// </summary>
        public const string HideTransferOutHidden = ") AND DeletedByBuyer=";
        public const string HideTransferOutOwner = " AND BuyerId=";
        public const string HideTransferInSql = "UPDATE [<@'@>Transaction] SET DeletedBySeller=1 WHERE Id IN(";
        public const string HideTransferInHidden = ") AND DeletedBySeller=";
        public const string HideTransferInOwner = " AND SellerId=";

        /// <summary>查询条件：隐藏标记 + "0" + 条件 + UID</summary>
        public const string BuyHidden = "DeletedByBuyer=";
        /// <summary>
        /// BuyHidden + "0" + BuyCondition + UID gives "DeletedByBuyer=0 AND Item&lt;&gt;0 AND
        /// BuyerId=42".
        /// </summary>
        public const string BuyCondition = " AND Item<>0 AND BuyerId=";
        public const string SellHidden = "DeletedBySeller=";
        public const string SellCondition = " AND Item<>0 AND SellerId=";
        public const string TransferOutHidden = "DeletedByBuyer=";
        public const string TransferOutCondition = " AND Item=0 AND BuyerId=";
        public const string TransferInHidden = "DeletedBySeller=";
        public const string TransferInCondition = " AND Item=0 AND SellerId=";

        /// <summary>分页查询</summary>
        public const string PageSelectTop = "SELECT TOP ";
        /// <summary>
        /// For page 3 of 20 the query reads "SELECT TOP 20 * FROM ... WHERE cond AND Id NOT IN
        /// (SELECT TOP 40 Id FROM ... WHERE cond ORDER BY Id DESC) ORDER BY Id DESC". The inner
        /// query skips the 40 newest records, so the same condition must go in both places.
        /// </summary>
        public const string PageFrom = " * FROM [<@'@>Transaction] WHERE ";
        public const string PageSkipTop = " AND Id NOT IN (SELECT TOP ";
        public const string PageSkipFrom = " Id FROM [<@'@>Transaction] WHERE ";
        public const string PageSkipOrder = " ORDER BY Id DESC)";
        public const string PageOrder = " ORDER BY Id DESC";

        /// <summary>在线状态与导航</summary>
        public const string OnlineStatus = "查看交易记录";
        public const string UserCenterText = "用户中心";
        public const string UserCenterUrl = "UserCenter.aspx";
        public const string RecordsText = "交易记录";

        /// <summary>各分类的标题与地址</summary>
        public const string BuyTitle = "购买记录";
        /// <summary>
        /// Each address carries the sort value the page reads back through SortQueryKey.
        /// </summary>
        public const string BuyUrl = "record.aspx?sort=buy";
        public const string SellTitle = "出售记录";
        public const string SellUrl = "record.aspx?sort=sell";
        public const string TransferOutTitle = "转出记录";
        public const string TransferOutUrl = "record.aspx?sort=transferout";
        public const string TransferInTitle = "转入记录";
        public const string TransferInUrl = "record.aspx?sort=transferin";

        /// <summary>模板属性名</summary>
        public const string PagerAttribute = "pager";
        public const string SortAttribute = "sort";
        public const string RecordsAttribute = "records";
        public const string HrefAttribute = "href";
        public const string TitleAttribute = "title";
    }
}
