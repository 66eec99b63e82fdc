namespace TalsaZa.VO.Request
{
    public class RequestSelfAppSvrGetOemDisplayDTO
    {
        /// <summary>
        /// Has no default, so it stays null unless a caller sets it.
        /// </summary>
        public string? OemID { get; set; }
    }
}
