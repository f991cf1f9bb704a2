namespace DalroNia.Kernel
{
    /// <summary>
    /// 交易记录 (record.aspx) 的模板名
    /// </summary>
    public static class SpecificFile
    {
        public const string LIBRARY = "record";
    }

    /// <summary>
    /// 交易记录 (record.aspx) 的 SQL 片段
    /// </summary>
    public static class NonQuery
    {
        /// <summary>隐藏转出记录：… + 编号列表 + A108 + "0" + A109 + UID</summary>
        public const string CreateTempTable = "UPDATE [<@'@>Transaction] SET DeletedByBuyer=1 WHERE Id IN(";
        /// <summary>记录总数：… + 条件</summary>
        public const string GetAll = "SELECT COUNT(*) FROM [<@'@>Transaction] WHERE ";
    }

    /// <summary>
    /// 交易记录 (record.aspx) 的请求键、取值、模板属性名、文字与 SQL 片段。
    /// 分类 sort：buy 购买 (默认)、sell 出售、transferout 转出、transferin 转入 (Item=0 为转账)
    /// </summary>
    public static class SpecificString
    {
        /// <summary>请求键：分类 (GET、POST、分页链接)，隐藏的编号列表 (POST)</summary>
        public const string A055 = "sort";
        public const string A098 = "sort";
        public const string A124 = "sort";
        public const string A097 = "ids";
        /// <summary>隐藏后转回来源页时去掉 total 参数</summary>
        public const string A114 = @"(?<=[?&])total=\d*&?";

        /// <summary>分类取值</summary>
        public const string A103 = "sell";
        public const string A107 = "transferout";
        public const string A110 = "transferin";
        public const string A128 = "sell";
        public const string A131 = "transferout";
        public const string A135 = "transferin";

        /// <summary>隐藏：… WHERE Id IN(列表) AND 隐藏标记=0 AND 本人编号</summary>
        public const string A100 = "UPDATE [<@'@>Transaction] SET DeletedByBuyer=1 WHERE Id IN(";
        public const string A101 = ") AND DeletedByBuyer=";
        public const string A102 = " AND BuyerId=";
        public const string A104 = "UPDATE [<@'@>Transaction] SET DeletedBySeller=1 WHERE Id IN(";
        public const string A105 = ") AND DeletedBySeller=";
        public const string A106 = " AND SellerId=";
        public const string A108 = ") AND DeletedByBuyer=";
        public const string A109 = " AND BuyerId=";
        public const string A111 = "UPDATE [<@'@>Transaction] SET DeletedBySeller=1 WHERE Id IN(";
        public const string A112 = ") AND DeletedBySeller=";
        public const string A113 = " AND SellerId=";

        /// <summary>查询条件：隐藏标记 + "0" + 条件 + UID</summary>
        public const string A127 = "DeletedByBuyer=";
        public const string A152 = " AND Item<>0 AND BuyerId=";
        public const string A129 = "DeletedBySeller=";
        public const string A147 = " AND Item<>0 AND SellerId=";
        public const string A132 = "DeletedByBuyer=";
        public const string A148 = " AND Item=0 AND BuyerId=";
        public const string A136 = "DeletedBySeller=";
        public const string A151 = " AND Item=0 AND SellerId=";

        /// <summary>分页查询</summary>
        public const string A137 = "SELECT TOP ";
        public const string A138 = " * FROM [<@'@>Transaction] WHERE ";
        public const string A139 = " AND Id NOT IN (SELECT TOP ";
        public const string A140 = " Id FROM [<@'@>Transaction] WHERE ";
        public const string A153 = " ORDER BY Id DESC)";
        public const string A141 = " ORDER BY Id DESC";

        /// <summary>在线状态与导航</summary>
        public const string A115 = "查看交易记录";
        public const string A116 = "用户中心";
        public const string A117 = "UserCenter.aspx";
        public const string A118 = "交易记录";

        /// <summary>各分类的标题与地址</summary>
        public const string A145 = "购买记录";
        public const string A126 = "record.aspx?sort=buy";
        public const string A146 = "出售记录";
        public const string A130 = "record.aspx?sort=sell";
        public const string A133 = "转出记录";
        public const string A134 = "record.aspx?sort=transferout";
        public const string A149 = "转入记录";
        public const string A150 = "record.aspx?sort=transferin";

        /// <summary>模板属性名</summary>
        public const string A122 = "pager";
        public const string A123 = "sort";
        public const string A142 = "records";
        public const string A143 = "href";
        public const string A144 = "title";
    }
}
