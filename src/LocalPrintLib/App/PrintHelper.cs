/*
 * Lays out and prints text through a System.Drawing PrintDocument. The Text setter turns line
 * breaks into single '\r' separators, Print picks the printer and starts the job, and the
 * PrintPage handler walks the lines top to bottom, keeping a running y position in yPos. Each line
 * is drawn as a table, a dashed rule, or a centered, header or plain line that may wrap. Tables
 * are parsed into Table, Row and Cell objects to measure column widths first, then drawn row by
 * row. Every marker string comes from StringTable, and the cell regex is built once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Text.RegularExpressions;
using StringTables;

namespace RALRAREX.Libs.LocalPrint
{
    public class PrintHelper
    {
        public int MarginTop
        {
            get => _MarginTop;
            set => _MarginTop = value;
        }

        public int MarginLeft
        {
            get => _MarginLeft;
            set => _MarginLeft = value;
        }

        public string FontFamily
        {
            get => _FontFamily;
            set => _FontFamily = value;
        }

        public int Font58Size
        {
            get => _Font58Size;
            set => _Font58Size = value;
        }

        public int Font80Size
        {
            get => _Font80Size;
            set => _Font80Size = value;
        }

        public int PrintSpace
        {
            get => _PrintSpace;
            set => _PrintSpace = value;
        }

        public PrintHelper()
        {
            _PrintDocument = new PrintDocument();
            // Margins take left, right, top and bottom in that order, so only the bottom gets 20,
            // and it is set on both page-settings objects.
            var margins = new Margins(0, 0, 0, 20);
            _PrintDocument.OriginAtMargins = false;
            _PrintDocument.DefaultPageSettings.Margins = margins;
            _PrintDocument.PrinterSettings.DefaultPageSettings.Margins = margins;
            _PrintDocument.DefaultPageSettings.Landscape = false;
            _PrintDocument.PrintPage += _PrintDocument_PrintPage;
            _PrintDocument.BeginPrint += _PrintDocument_BeginPrint;
            _Regex = new Regex(StringTable.CellPattern(), RegexOptions.IgnoreCase);
            // _FontFamily starts out as StringTable.DefaultFontFamily(), so the first installed
            // font family is only used when that value is null or empty.
            if (string.IsNullOrEmpty(FontFamily))
            {
                InstalledFontCollection installedFonts = new InstalledFontCollection();
                FontFamily = installedFonts.Families.FirstOrDefault().Name;
            }
        }

        public PrintDocument GetPrintDocument()
        {
            return _PrintDocument;
        }

        public void Print(string printerName)
        {
            _PrintDocument.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
            // StandardPrintController prints without the progress dialog that WinForms' default
            // controller shows.
            _PrintDocument.PrintController = new StandardPrintController();
            _PrintDocument.Print();
        }

        public string Text
        {
            get => _Text;
            // A null value becomes empty, the escaped newline sequence becomes a line break, and
            // every '\n' then becomes '\r', so PrintPage only has to split on '\r'; for example
            // "a\r\nb" ends up as "a\r\rb" and splits into "a", "" and "b".
            set => _Text = value == null ? string.Empty : value.Replace(StringTable.EscapedNewLine(), StringTable.LineBreak()).Replace('\n', '\r');
        }

        private void _PrintDocument_BeginPrint(object sender, PrintEventArgs e)
        {
        }

        private int _MarginTop = 10;
        private int _MarginLeft;

        private string _FontFamily = StringTable.DefaultFontFamily();

        /// <summary>
        /// The 58 size is used when the printable width is under 280, the 80 size otherwise.
        /// </summary>
        private int _Font58Size = 8;
        private int _Font80Size = 10;

        private void _DrawDashedLine(Graphics graphics, float left, float len, float top)
        {
            // Segments are 7 long and start every 10 units, and the loop is inclusive, so it draws
            // cnt + 1 of them. For len 100, cnt is 10, 100 % 6 is 4, so cnt becomes 11 and 12
            // segments are drawn. A negative len such as -5 gives cnt 0 then 1, so 2 segments are
            // still drawn.
            int cnt = (int)(len / 10);
            if (len % 6 != 0)
            {
                cnt++;
            }

            float x = left;
            for (int k = 0; k <= cnt; k++)
            {
                graphics.DrawLine(new Pen(Color.Black, 1), x, top, x + 7, top);
                x += 10;
            }
        }

        private readonly PrintDocument _PrintDocument;

        private readonly Regex _Regex;
        /// <summary>
        /// Set again on every page from the printable width, minus PrintSpace; all horizontal
        /// layout is measured against it.
        /// </summary>
        private float _Width;
        private int _PrintSpace = 0;
        /// <summary>
        /// Set again on every page to fontSize / 4, but never below 2: size 8 or 10 gives 2, and
        /// size 12 gives 3.
        /// </summary>
        private int _LineSpace = 2;

        private string _Text;
        private const string _TrStartString = "<tr>";
        private const string _TrEndString = "</tr>";

        private void _PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // PrintableArea is in hundredths of an inch, so the 280 threshold picks between
            // Font80Size and Font58Size.
            _Width = e.PageSettings.PrintableArea.Width;
            var fontFamily = new FontFamily(FontFamily);
            var fontSize = _Width >= 280 ? Font80Size : Font58Size;

            _Width -= PrintSpace;
            
            var dashesLength = fontSize / 4;
            _LineSpace = dashesLength > 2 ? dashesLength : 2;

            Font font = new Font(fontFamily, fontSize, GraphicsUnit.Point);
            // The header size is 1.5 times the base size, truncated: 10 gives 15 and 8 gives 12.
            Font font_Header = new Font(fontFamily, (int)(fontSize * 1.5), GraphicsUnit.Point);
            var brush = Brushes.Black;
            string[] lines = Text.Split('\r');

            int lineCount = 0;
            string line = string.Empty;

            float yPos = MarginTop;
            Font font2 = font;
            // Each line starts again with the base font and base line height; later branches may
            // switch to the header font.
            foreach (string eString in lines)
            {
                font2 = font;
                line = eString;

                int dlineHeight = font2.Height + _LineSpace;

                float xPos = MarginLeft;
                bool isCenter = false;
                // Parsing repeatedly takes the text between the first row-start and row-end
                // markers still in line, then cuts line just after that row end.
                if (line.StartsWith(StringTable.TableStart()))
                {
                    int startPos = 0;
                    Table table = new Table();
                    int rowcnt = 0;
                    do // 행 Loop
                    {
                        rowcnt++;
                        startPos = line.IndexOf(StringTable.RowStart());
                        int endPos = line.IndexOf(StringTable.RowEnd());

                        if (startPos <= -1)
                        {
                            break;
                        }
                        startPos += StringTable.RowStart().Length;
                        string trStr = line.Substring(startPos, endPos - startPos);

                        MatchCollection matches = _Regex.Matches(trStr);

                        Row row = new Row();
                        row.IsFirst = rowcnt == 1;
                        int colcnt = 0;
                        foreach (Match match in matches) // 열 Loop
                        {
                            string colSpanStr = match.Groups[1].Value;
                            // Group 1 holds the colspan digits, and match.Result with
                            // CellReplacement produces the cell text.
                            string colValue = match.Result(StringTable.CellReplacement());

                            int colspan = 1;
                            if (!string.IsNullOrEmpty(colSpanStr))
                            {
                                // A colspan that does not parse leaves colspan at 0, because
                                // TryParse writes 0 when it fails.
                                int.TryParse(colSpanStr, out colspan);
                            }

                            float columnWidth = e.Graphics.MeasureString(colValue.Replace(StringTable.Filler(), StringTable.FillerReplacement()), font2).Width;
                            // For the first row, or a column beyond the known widths, the list
                            // grows to colcnt + colspan. The cell's whole width goes to its first
                            // column and 0 to each spanned column, so first-row cells with
                            // colspans 1 and 2 give [w0, w1, 0].
                            if (rowcnt == 1 || colcnt >= table.Widths.Count)
                            {
                                while (table.Widths.Count < colcnt + colspan)
                                {
                                    table.Widths.Add(table.Widths.Count == colcnt ? columnWidth : 0);
                                }
                            }
                            else if (colspan == 1 && table.Widths[colcnt] < columnWidth)
                            {
                                // A later row widens a single-span column only if no first-row
                                // cell starting at that column ends with Filler. A first-row
                                // cell's starting column is the sum of the colspans before it.
                                if (!table.Rows[0].Cells.Where((h, i) => table.Rows[0].Cells.Take(i).Sum(p => p.Colspan) == colcnt).Any(h => h.Value.EndsWith(StringTable.Filler())))
                                {
                                    table.Widths[colcnt] = columnWidth;
                                }
                            }

                            colcnt += colspan;

                            row.Cells.Add(new Cell { Value = colValue, Colspan = colspan });

                        }

                        table.Rows.Add(row);
                        // The loop stops once the remainder equals TableEnd or no row start is
                        // found; when no row start is found, the break happens before an empty row
                        // is added.
                        line = line.Substring(endPos + StringTable.RowEnd().Length);
                    } while (!(line == StringTable.TableEnd()) && startPos > -1);
                    // Leftover width is spread over the columns, but Sum() is taken again after
                    // each column grows. Widths [100, 50] on a width of 300 become 200, then 50 +
                    // 150*50/250 = 80, giving [200, 80].
                    float remainWidth = _Width - table.Widths.Sum();
                    if (remainWidth > 0)
                    {
                        for (int i = 0; i < table.Widths.Count; i++)
                        {
                            table.Widths[i] += remainWidth * table.Widths[i] / table.Widths.Sum();
                        }
                    }
                    if (remainWidth < 0)
                    {
                        // When the columns are too wide, the whole overflow is taken from the
                        // first column.
                        table.Widths[0] = table.Widths[0] + remainWidth;
                    }
                    lineCount = 0;
                    foreach (Row trs in table.Rows)
                    {
                        lineCount++;
                        xPos = MarginLeft;
                        int colcnt = 0;
                        foreach (Cell td in trs.Cells) // 열
                        {
                            SizeF size = e.Graphics.MeasureString(td.Value, font2);
                            float columnWidth = size.Width;

                            // When there is more than one column, the last one is right-aligned to
                            // _Width by its own measured width. colcnt counts spanned columns, not
                            // cells.
                            if (colcnt > 0 && colcnt == table.Widths.Count - 1)
                            {
                                xPos = _Width - columnWidth;
                            }

                            // A cell wrapped in DashedLineMarker has DashedLineTrim removed and is
                            // centered on the page. Dashed lines are drawn on its left and right
                            // at yPos + fontSize, and the left one stops 20 short of the text.
                            if (td.Value.StartsWith(StringTable.DashedLineMarker()) && td.Value.EndsWith(StringTable.DashedLineMarker()))
                            {
                                string removeStr = td.Value.Replace(StringTable.DashedLineTrim(), StringTable.EmptyText());
                                size = e.Graphics.MeasureString(removeStr, font2);
                                columnWidth = size.Width;
                                xPos = _Width > columnWidth ? (float)(0.5 * (_Width - columnWidth)) : 0;
                                e.Graphics.DrawString(td.Value.Replace(StringTable.DashedLineTrim(), StringTable.EmptyText()), font2, brush, xPos, yPos);

                                _DrawDashedLine(e.Graphics, MarginLeft, xPos - 20, yPos + fontSize);
                                _DrawDashedLine(e.Graphics, xPos + columnWidth, _Width - xPos - columnWidth, yPos + fontSize);
                            }
                            else
                            {
                                e.Graphics.DrawString(td.Value, font2, brush, xPos, yPos);
                            }

                            // Moves x by the widths of every column this cell spans.
                            xPos += table.Widths.Skip(colcnt).Take(td.Colspan).Sum();
                            colcnt += td.Colspan;
                        }

                        if (trs.Cells.Count > 0)
                        {
                            yPos += dlineHeight;
                        }
                        else
                        {
                            // A row with no cells still advances by the font size, in points,
                            // instead of a full line height.
                            yPos += fontSize;
                        }

                        // First Row 아래에 줄 그어줌
                        if (lineCount == 1)
                        {
                            // A dashed rule goes under the first row, and the 3-unit step keeps
                            // the next row clear of it.
                            xPos = MarginLeft;
                            _DrawDashedLine(e.Graphics, MarginLeft, _Width, yPos);
                            yPos += 3;
                        }
                        // 마지막 라인이면 마지막 라인 하단에 선 그어줌.
                    }
                    if (lineCount > 1)
                    {
                        // A closing rule is drawn only when the table had more than one row.
                        _DrawDashedLine(e.Graphics, MarginLeft, _Width, yPos);
                        yPos += 3;
                    }
                    xPos = MarginLeft;
                    // If the table closes the line, move on to the next line. Otherwise the text
                    // after the first TableEnd falls through to the handling below.
                    if (line.EndsWith(StringTable.TableEnd(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    int lastIndex = line.IndexOf(StringTable.TableEnd(), StringComparison.CurrentCultureIgnoreCase);
                    line = line.Substring(lastIndex + StringTable.TableEnd().Length);
                }

                #region HorizontalRuleString

                // This tests eString, the original line, and on a match it replaces line with the
                // whole line minus its center tags.
                if (eString.StartsWith(StringTable.CenterTag()))
                {
                    line = eString.Replace(StringTable.CenterTag(), StringTable.EmptyText())
                        .Replace(StringTable.CenterTagEnd(), StringTable.EmptyText());
                    isCenter = true;
                }

                #endregion HorizontalRuleString

                #region HeaderString

                // Header lines use the larger font and a line height taken from it.
                if (line.StartsWith(StringTable.HeaderTag()))
                {
                    font2 = font_Header;
                    dlineHeight = font2.Height + _LineSpace;
                    line = line.Replace(StringTable.HeaderTag(), StringTable.EmptyText());
                }
                else
                {
                    font2 = font;
                }

                #endregion HeaderString

                // A line wrapped in DashedLineMarker becomes a full-width dashed rule and does not
                // draw its text.
                if (line.StartsWith(StringTable.DashedLineMarker()) && line.EndsWith(StringTable.DashedLineMarker()))
                {
                    _DrawDashedLine(e.Graphics, MarginLeft, _Width, yPos);
                    yPos += 3;
                    lineCount++;
                }
                else
                {
                    // X Position 센터 정렬일 경우
                    float columnWidth = e.Graphics.MeasureString(line, font2).Width;
                    if (isCenter)
                    {
                        xPos = _Width > columnWidth ? (float)(0.5 * (_Width - columnWidth)) : 0;
                    }

                    // Column이 2줄이 넘어 갈 경우 multiLine 체크함.
                    int multiLine = (int)Math.Ceiling((columnWidth + MarginLeft * 2) / _Width);

                    // multiLine is ceil((text width + 2*MarginLeft) / _Width). With _Width 280 and
                    // MarginLeft 0, text 600 wide gives 3. It is 0 only for an empty line with
                    // MarginLeft 0, which draws Filler and counts as one line. Centered lines are
                    // never wrapped.
                    if (multiLine == 0)
                    {
                        multiLine = 1;
                        e.Graphics.DrawString(StringTable.Filler(), font2, brush, xPos, yPos);
                    }
                    else if (multiLine < 2 | isCenter)
                    {
                        e.Graphics.DrawString(line, font2, brush, xPos, yPos);
                    }
                    else
                    {
                        var stringFormat = new StringFormat();
                        stringFormat.LineAlignment = StringAlignment.Near;
                        stringFormat.FormatFlags = StringFormatFlags.LineLimit;

                        // Wrapped text goes into a rectangle _Width - 2*MarginLeft wide and
                        // multiLine lines tall; LineLimit drops any line that would be cut off at
                        // the bottom.
                        Size maxsize = new Size((int)(_Width - (MarginLeft * 2)), dlineHeight * multiLine);
                        Rectangle rt = new Rectangle(new Point((int)xPos, (int)yPos), maxsize);
                        e.Graphics.DrawString(line, font2, brush, rt, stringFormat);
                    }

                    yPos += dlineHeight * multiLine;
                    // Centered and header lines get an extra fontSize gap. Header lines are found
                    // by comparing the font size with the header font's size.
                    if (isCenter || font2.Size == font_Header.Size)
                    {
                        yPos += fontSize;
                    }

                    lineCount++;
                }
            }
        }
    }

    internal class Table
    {
        public List<Row> Rows { get; set; } = new List<Row>(); // 행 : Row

        /// <summary>
        /// One width per grid column, summed over colspans; a spanned column can hold 0.
        /// </summary>
        public List<float> Widths { get; set; } = new List<float>(); // Column Widths
    }
    internal class Row
    {
        public List<Cell> Cells { get; set; } = new List<Cell>(); // 열 : Cell
        public bool IsFirst { get; set; }
    }

    internal class Cell
    {
        public string Value { get; set; }
        public int Colspan { get; set; }
    }
}
