namespace TalsaZa.Shared
{
    /// <summary>
    /// Values are compile-time constants and get inlined where used, so any change needs a rebuild
    /// of the code that reads them.
    /// </summary>
    internal class ConstData
    {
        /// <summary>
        /// 程序名称.
        /// </summary>
        public const string MyAppName = "示例管理系统";

        /// <summary>
        /// OEM的ID号
        /// </summary>
        public const string OemID = "0";

        /// <summary>
        /// 客户端，参看SaasConst/AppID类
        /// </summary>
        public const string ClientAppID = "2000";

        /// <summary>
        /// 站点根目录Url
        /// </summary>
        public const string SiteRoot = "https://pc.cloudadmin.example";
        /// <summary>
        /// 副屏Url
        /// </summary>
        public const string SecondaryScreenUrl = "https://pc.cloudadmin.example/SecondaryScreen.html";
    }
}
