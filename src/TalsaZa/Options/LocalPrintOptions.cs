namespace TalsaZa.Options
{
    public class LocalPrintOptions
    {
        /// <summary>
        /// Starts as an empty list rather than null, so options with no printers configured can
        /// still be iterated.
        /// </summary>
        public List<PrintPositionItem> Printers { get; set; } = new List<PrintPositionItem>();

        /// <summary>
        /// 字体名称
        /// </summary>
        public string FontFamily { get; set; } = "Microsoft YaHei";

        /// <summary>
        /// 58纸小票字体大小
        /// </summary>
        public int Font58Size { get; set; } = 8;
        /// <summary>
        /// 大票小票字体大小
        /// </summary>
        public int Font80Size { get; set; } = 10;
    }

    [Serializable]
    public class PrintPositionItem
    {
        public int Position { get; set; }
        public string? PrinterName { get; set; }
        public int Space { get; set; }
        public bool Enable { get; set; }
    }
}
