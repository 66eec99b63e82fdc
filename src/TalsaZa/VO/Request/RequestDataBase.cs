using System.Runtime.Serialization;

namespace TalsaZa.VO.Request
{
    /// <summary>
    /// 请求的数据类型
    /// </summary>
    public class RequestDataBase
    {
        [DataMember]
        public int AppID { get; set; }

        /// <summary>
        /// Token and SessionID default to empty strings rather than null when never set.
        /// </summary>
        [DataMember]
        public string Token { get; set; } = string.Empty;

        [DataMember]
        public string SessionID { get; set; } = string.Empty;

        public RequestDataBase()
        { }
    }
}
