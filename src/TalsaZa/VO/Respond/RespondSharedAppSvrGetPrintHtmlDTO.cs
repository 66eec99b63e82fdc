using System.Runtime.Serialization;

namespace TalsaZa.VO.Respond
{
    public class RespondSharedAppSvrGetPrintHtmlDTO
    {
        /// <summary>
        /// Starts empty rather than null until a list is assigned.
        /// </summary>
        public List<RespondSharedAppSvrGetPrintHtmlItemDTO> Datas { get; set; } = new List<RespondSharedAppSvrGetPrintHtmlItemDTO>();
    }

    public class RespondSharedAppSvrGetPrintHtmlItemDTO
    {
        /// <summary>
        /// Nullable, so an item may carry no markup.
        /// </summary>
        [DataMember]
        public string? Html { get; set; }
        [DataMember]
        public int Index { get; set; }
    }
}
