/*
 * Renders receipt markup through PrintHelper into a preview bitmap, without a printer, and checks
 * the layout by measuring ink. IsRule, Lines and Columns turn the page into dashed rules, bands of
 * text rows and inked columns. They scan only the first 400 rows and, for text, Width + 20
 * columns. Text uses capital letters whose strokes connect top to bottom, so each text line forms
 * one unbroken band.
 */
using System.Drawing.Printing;
using RALRAREX.Libs.LocalPrint;
using Xunit;

namespace TalsaZa.Tests;

/// <summary>PrintHelper 的小票版式, 经 GetPrintDocument 画到预览图上 (1 像素 = 0.01 英寸); 文字用笔画上下相连的大写字母</summary>
public class ReceiptLayoutTests
{
    /// <summary>Mono 的 PrintableArea 为空, 纸宽就是 -PrintSpace</summary>
    private const int Width = 280;

    /// <summary>
    /// PrintSpace = -280 gives a 280-pixel paper width, and the first preview page is returned as
    /// the image.
    /// </summary>
    private static Bitmap Draw(string text)
    {
        var helper = new PrintHelper { Text = text, FontFamily = "WenQuanYi Micro Hei", PrintSpace = -Width };
        var document = helper.GetPrintDocument();
        var preview = new PreviewPrintController();
        document.PrintController = preview;
        document.Print();
        return (Bitmap)preview.GetPreviewPageInfo()[0].Image;
    }

    private static bool Ink(Bitmap page, int x, int y)
    {
        var pixel = page.GetPixel(x, y);
        // A pixel counts as ink when it is mostly opaque and darker than half brightness. For
        // example, a white pixel has brightness 1 and is not ink.
        return pixel.A > 128 && pixel.GetBrightness() < 0.5;
    }

    /// <summary>虚线: 整个纸宽上每 10 像素有一段墨</summary>
    private static bool IsRule(Bitmap page, int y) =>
        Enumerable.Range(0, Width / 10).All(k => Enumerable.Range(k * 10, 10).Count(x => Ink(page, x, y)) >= 5);

    /// <summary>
    /// These are the rows that pass IsRule: across 280 pixels, each of the 28 ten-pixel segments
    /// has at least 5 inked pixels. Text rows leave some segment too empty to pass.
    /// </summary>
    private static List<int> Rules(Bitmap page) => Enumerable.Range(0, 400).Where(y => IsRule(page, y)).ToList();

    /// <summary>文字行: 有墨且不是虚线的连续像素行 (上, 下)</summary>
    private static List<(int Top, int Bottom)> Lines(Bitmap page)
    {
        var lines = new List<(int Top, int Bottom)>();
        for (var y = 0; y < 400; y++)
        {
            // Rows that are blank or are rules are skipped. Adjacent inked rows merge: ink at rows
            // 10, 11, 12 and 15 gives bands (10,12) and (15,15).
            if (IsRule(page, y) || !Enumerable.Range(0, Width + 20).Any(x => Ink(page, x, y))) { continue; }
            if (lines.Count > 0 && lines[lines.Count - 1].Bottom == y - 1) { lines[lines.Count - 1] = (lines[lines.Count - 1].Top, y); }
            else { lines.Add((y, y)); }
        }
        return lines;
    }

    /// <summary>一行文字里有墨的列</summary>
    private static List<int> Columns(Bitmap page, (int Top, int Bottom) line) =>
        Enumerable.Range(0, Width + 20).Where(x => Enumerable.Range(line.Top, line.Bottom - line.Top + 1).Any(y => Ink(page, x, y))).ToList();

    [Fact]
    public void CenterLineIsCentredAndHeaderLineIsTaller()
    {
        var page = Draw("<center>HI</center>\r@@2TITLE\rTITLE");
        var lines = Lines(page);
        var centre = Columns(page, lines[0]);
        // Left and right margins must match within 4 pixels. For example, ink from 120 to 162
        // gives 120 − (280 − 162) = 2.
        Assert.InRange(centre.First() - (Width - centre.Last()), -4, 4);
        // This rules out a line that merely spans the whole width.
        Assert.True(centre.First() > 100);
        // The @@2 line must be taller than the same text without it.
        Assert.True(lines[1].Bottom - lines[1].Top > lines[2].Bottom - lines[2].Top);
    }

    [Fact]
    public void DashedLineIsARuleAcrossThePaper()
    {
        var page = Draw("UP\r----------\rDOWN");
        // Ten dashes give exactly one rule, lying between the two text lines.
        var rule = Assert.Single(Rules(page));
        var lines = Lines(page);
        Assert.Equal(2, lines.Count);
        Assert.InRange(rule, lines[0].Bottom, lines[1].Top);
    }

    [Fact]
    public void TableRightAlignsLastColumnRulesFirstRowAndEndAndColspanDoesNotWiden()
    {
        const string rows = "<tr><td>ITEM</td><td>QTY</td><td>SUM</td></tr><tr><td>TEA</td><td>2</td><td>36.00</td></tr>";
        var plain = Draw($"<table>{rows}</table>");
        var spanned = Draw($"<table>{rows}<tr><td colspan=\"2\">TOTAL TOTAL TOTAL TOTAL</td><td>74.00</td></tr></table>");
        var lines = Lines(spanned);
        // The three rows give three text bands. Rules are excluded from Lines.
        Assert.Equal(3, lines.Count);
        // The last column of every row ends at the right edge.
        Assert.All(lines, line => Assert.InRange(Columns(spanned, line).Last(), Width - 4, Width + 4));
        var rules = Rules(spanned);
        Assert.Equal(2, rules.Count);
        Assert.InRange(rules[0], lines[0].Bottom, lines[1].Top);
        Assert.True(rules[1] >= lines[2].Bottom);
        // A wide colspan cell must not move the columns of the TEA row.
        Assert.Equal(Columns(plain, Lines(plain)[1]), Columns(spanned, lines[1]));
        const string longer = "<tr><td>TEA</td><td>2</td><td>36.00</td><td>X</td></tr></table>";
        // Here the first row spans fewer columns than the four-cell row below it.
        var wider = Draw("<table><tr><td colspan=\"2\">TOTAL</td><td>SUM</td></tr>" + longer);
        var widerLines = Lines(wider);
        Assert.Equal(2, widerLines.Count);
        Assert.InRange(Columns(wider, widerLines[1]).Last(), Width - 4, Width + 4);
        var empty = Draw("<table><tr><td>TOTAL</td><td></td><td>SUM</td></tr>" + longer);
        // A colspan-2 cell lays out like a cell followed by an empty cell.
        Assert.Equal(Columns(empty, Lines(empty)[0]), Columns(wider, widerLines[0]));
    }

    [Fact]
    public void CrLfAndLfBreakLinesAndALineWiderThanThePaperWraps()
    {
        var page = Draw("A\r\nB\nC");
        // \r\n, \n and \r must give identical line bands.
        Assert.Equal(Lines(Draw("A\rB\rC")), Lines(page));
        Assert.Equal(3, Lines(page).Count);
        // Twenty WIDE words cannot fit in 280 pixels, so the line must wrap with every line inside
        // the paper.
        var wide = Draw("A\r" + string.Join(" ", Enumerable.Repeat("WIDE", 20)));
        Assert.True(Lines(wide).Count > 2);
        Assert.All(Lines(wide), line => Assert.True(Columns(wide, line).Last() <= Width));
    }
}
