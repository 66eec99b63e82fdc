namespace TalsaZa.VO.Request
{
    /// <summary>
    /// 请求的代理类
    /// </summary>
    public class RequestData<T> : RequestDataBase
        where T : class,new()
    {
        public T Data { get; set; } = new T();

        /// <summary>
        /// 构造函数
        /// </summary>
        public RequestData(): base()
        {
        }

        /// <summary>
        /// Copies only AppID, SessionID and Token from data; Data keeps its freshly created T
        /// instance.
        /// </summary>
        public RequestData(RequestDataBase data)
        {
            this.AppID = data.AppID;
            this.SessionID = data.SessionID;
            this.Token = data.Token;
        }
    }
}
