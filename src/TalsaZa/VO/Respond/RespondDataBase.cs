using System.Runtime.Serialization;

namespace TalsaZa.VO.Respond
{
    /// <summary>
    /// 应答的错误实体
    /// </summary>
    [Serializable]
    [DataContract]
    public class RespondDataBase
    {
        /// <summary>
        /// 操作错误的代码
        /// 接口中,该属性> 只能在服务器上修改
        /// </summary>
        /// <returns></returns>
        [DataMember]
        public int ErrorCode { get; set; }

        /// <summary>
        /// 操作错误的消息
        /// </summary>
        /// <returns></returns>
        [DataMember]
        public string ErrorMessage { get; set; } = string.Empty;


        /// <summary>
        /// 构造函数
        /// </summary>
        public RespondDataBase()
        { }
    }

    /// <summary>
    /// 应答的数据实体
    /// </summary>
    [Serializable]
    [DataContract]
    public class RespondData<T> : RespondDataBase where T : new()
    {
        /// <summary>
        /// 数据
        /// </summary>
        /// <returns></returns>
        [DataMember]
        public T? Data { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RespondData() : base()
        { }
    }
}
