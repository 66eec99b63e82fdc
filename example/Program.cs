// LocalPrintLib 示例: 把小票标记文件打印到打印机, 或把第一页画成 PNG.
// 用法: mono Example.exe <标记文件> <打印机名|输出.png> [字体] [PrintSpace]
// Mono 下 PrintableArea 为空, 纸宽就是 -PrintSpace (80mm 用 -280, 58mm 用 -200).
using System.Drawing.Imaging;
using System.Drawing.Printing;
using RALRAREX.Libs.LocalPrint;

var helper = new PrintHelper
{
    Text = File.ReadAllText(args[0]),
    FontFamily = args.Length > 2 ? args[2] : "WenQuanYi Micro Hei",
    PrintSpace = args.Length > 3 ? int.Parse(args[3]) : -280
};
if (!args[1].EndsWith(".png", StringComparison.OrdinalIgnoreCase))
{
    helper.Print(args[1]);
    return;
}
var document = helper.GetPrintDocument();
var preview = new PreviewPrintController();
document.PrintController = preview;
document.Print();
preview.GetPreviewPageInfo()[0].Image.Save(args[1], ImageFormat.Png);
