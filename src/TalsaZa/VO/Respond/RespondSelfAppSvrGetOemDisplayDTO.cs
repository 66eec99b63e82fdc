namespace TalsaZa.VO.Respond
{
    public class RespondSelfAppSvrGetOemDisplayDTO
    {
        public int SaasPrdID { get; set; }
        /// <summary>
        /// Text fields default to empty strings, while the image URLs and OemID are nullable and
        /// may be absent.
        /// </summary>
        public string Mobile { get; set; } = string.Empty;
        public string? ShLoginBackGroudImgUrl { get; set; }
        public string? PcLoginBackGroudImgUrl { get; set; }
        public string? LogoImgUrl { get; set; }
        public bool IsOem { get; set; }
        public string OemName { get; set; } = string.Empty;
        public string ShPageTitle { get; set; } = string.Empty;
        public string PcPageTitle { get; set; } = string.Empty;
        public string? OemID { get; set; }
    }
}
