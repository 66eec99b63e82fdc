using System.Runtime.Serialization;

namespace TalsaZa.VO.Request
{
    public class RequestBizAppSvrGetPrintHtmlDTO
    {
        [DataMember]
        public int BizTypeID { get; set; }
        [DataMember]
        public bool IsRepeat { get; set; }
        [DataMember]
        public int PositionFlag { get; set; }
        /// <summary>
        /// Starts empty rather than null; callers can add IDs without creating a list.
        /// </summary>
        [DataMember]
        public List<string> KeyIDs { get; set; } = new List<string>();
    }
}
