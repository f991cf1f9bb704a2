namespace DalroNia.Kernel.Handlers
{
    /// <summary>
    /// 在线状态处理类: 在线状态所用的 COOKIE/SESSION 名称及在线列表筛选条件
    /// </summary>
    public partial class OnlineHandler
    {
        /// <summary>在线标识 COOKIE 名</summary>
        private const string _tag_cookie_sign = "onlinesign";
        /// <summary>在线标识 COOKIE 中的值键</summary>
        private const string _tag_cookie_value = "value";
        /// <summary>在线标识 COOKIE 中上次所到页面的键</summary>
        private const string _tag_cookie_page = "page";
        /// <summary>在线缓存刷新 COOKIE 名</summary>
        private const string _tag_cookie_refresh_tag = "onlinerefresh";
        /// <summary>刷新 COOKIE 中的套接字时间键</summary>
        private const string _tag_cookie_refresh_socket = "socket";
        /// <summary>刷新 COOKIE 中的刷新时间键</summary>
        private const string _tag_cookie_refresh_time = "time";
        /// <summary>在线标识 SESSION 键</summary>
        private const string _tag_cookie_session = "onlinesession";

        /// <summary>
        /// 在线列表 (Online.OnlineList.DataSource) 的筛选条件
        /// </summary>
        public static class OnlineCondition
        {
            /// <summary>仅在线会员 (不含游客)</summary>
            public const string User_OL = "GroupId<>1";
        }
    }
}
