using TalsaZa.Shared;

namespace TalsaZa.Options
{
    /// <summary>
    /// Bound from Config/SystemSettingOptions.json; keys missing from the file keep the ConstData
    /// defaults.
    /// </summary>
    public class SystemSettingOptions
    {
        private string siteRoot = ConstData.SiteRoot;
        /// <summary>
        /// 站点根目录
        /// </summary>
        public string SiteRoot
        {
            get
            {
                if (siteRoot.EndsWith("/")) { return siteRoot; }
                return siteRoot + '/';
            }
            set
            {
                siteRoot = value;
            }
        }
        /// <summary>
        /// 显示副屏
        /// </summary>
        public bool ShowSecondaryScreen { get; set; }
        /// <summary>
        /// 副屏站点
        /// </summary>
        public string? SecondaryScreenUrl { get; set; } = ConstData.SecondaryScreenUrl;
        /// <summary>
        /// 上送appID
        /// </summary>
        public int AppID { get; set; } = int.Parse(ConstData.ClientAppID);
        /// <summary>
        /// 是否显示小程序码
        /// </summary>
        public bool ShowMiniScreen { get; set; }
    }
}
