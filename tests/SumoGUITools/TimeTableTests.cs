/*
 * Tests the time table control's cell hit testing, vertical scrolling, mouse and keyboard
 * selection and Ctrl+C copy on a 3-column, 30-row grid. GridSource makes each cell's text name its
 * own cell, so copied text and selection rectangles can be checked directly, and TableProbe lets a
 * test call the protected mouse handlers. The constructor builds a 400x200 form with two frozen
 * rows of 20 pixels and columns at least 100 wide. The selection test runs through Gui.Run, so
 * that SendKeys input is handled by the message loop between its steps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SumoGUITools.Controls;
using SumoGUITools.LightControls;
using Xunit;

namespace Tests.SumoGUITools
{
    /// <summary>
    /// A grid whose cell (c, r) reads "c:r"; row 0 is the header.
    /// </summary>
    internal class GridSource : ITimeTableSource
    {
        private readonly int _cols, _rows;
        public GridSource(int cols, int rows) { _cols = cols; _rows = rows; }
        public int ITTS_GetColumnCount() => _cols;
        public int ITTS_GetRowCount() => _rows;
        public ITimeTableColumn ITTS_GetColumn(int index) => new Column(index);

        private class Column : ITimeTableColumn
        {
            private readonly int _c;
            public Column(int c) { _c = c; }
            public string ITTC_ColumnWidthIndicator() => "0:0";
            public string ITTC_GetString(int index) => _c + ":" + index;
            public CellStyle ITTC_GetStyle(TimeTable table, int index) => index == 0 ? table.HeaderStyle : table.NormalStyle;
        }
    }

    /// <summary>
    /// Gives the test the mouse entry points that WinForms calls.
    /// </summary>
    internal class TableProbe : TimeTableControl
    {
        /// <summary>
        /// Any other value of what does nothing. Each event is a left-button press with click count
        /// 1 at (x, y) in client pixels.
        /// </summary>
        public void Mouse(string what, int x, int y)
        {
            var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            if (what == "down") OnMouseDown(e);
            if (what == "move") OnMouseMove(e);
            if (what == "up") OnMouseUp(e);
        }
    }

    public class TimeTableTests : IDisposable
    {
        private readonly Form _form = new Form { Width = 400, Height = 200, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
        private readonly TableProbe _tt = new TableProbe { Dock = DockStyle.Fill };

        public TimeTableTests()
        {
            _tt.Table.FrozenRows = 2;
            _tt.Table.ItemHeight = 20;
            _tt.Table.MinColumnSize = 100;
            _tt.Table.Source = new GridSource(3, 30);
            _form.Controls.Add(_tt);
            _form.Show();
            // Refresh and DoEvents let pending paint and layout messages run before a test asks
            // for cells or scrollbar values.
            _tt.Refresh();
            Application.DoEvents();
        }

        public void Dispose() => _form.Dispose();

        [Fact]
        public void ScrolledRowsMoveUnderTheFrozenRows()
        {
            // Before scrolling, x=150 falls in column 1 (pixels 100 to 199) and y=70 falls in row
            // 3 (pixels 60 to 79).
            Assert.Equal(new Point(1, 3), _tt.Table.GetCell(150, 70));
            _tt.VerticalScrollbar.Value = 100;
            Application.DoEvents();
            Assert.Equal(100f, _tt.VerticalScrollbar.Value);
            // Frozen rows stay where they are, the rest moves up by five rows.
            Assert.Equal(new Point(1, 1), _tt.Table.GetCell(150, 30));
            // Scroll value 100 is five 20-pixel rows, so y=70 now reads row 3+5=8. The point
            // (350,1000) lies outside the cells and gives (-1,-1).
            Assert.Equal(new Point(1, 8), _tt.Table.GetCell(150, 70));
            Assert.Equal(new Point(-1, -1), _tt.Table.GetCell(350, 1000));
            // Bounded: the last row cannot scroll above the bottom.
            _tt.VerticalScrollbar.Value = 10000;
            // The largest value is the 600-pixel content height less the client height, plus one,
            // compared to whole numbers.
            Assert.Equal(30 * 20 - _tt.ClientRectangle.Height + 1, _tt.VerticalScrollbar.Value, 0);
        }

        [Fact]
        public void DragAndKeysSelectAndCtrlCCopiesTheSelectionAsTsv()
        {
            Gui.Run(_form,
                () =>
                {
                    // The press is in cell (2,3) and the drag goes to (1,2), so the selection
                    // spans columns 1 to 2 and rows 2 to 3, that is Rectangle(1,2,2,2).
                    _tt.Mouse("down", 250, 70);
                    _tt.Mouse("move", 150, 50);
                    _tt.Mouse("up", 150, 50);
                    Assert.Equal(new Rectangle(1, 2, 2, 2), _tt.Table.Selection);
                    _tt.Focus();
                    // SendKeys input is handled only after this step returns to the message loop,
                    // so the next step checks its effect.
                    SendKeys.Send("^c");
                },
                () =>
                {
                    // Rows of tab-separated cells, each row ending in a newline, the last row
                    // included.
                    Assert.Equal("1:2\t2:2" + Environment.NewLine + "1:3\t2:3" + Environment.NewLine, Clipboard.GetText());
                    SendKeys.Send("^a");
                },
                () =>
                {
                    Assert.Equal(new Rectangle(0, 0, 3, 30), _tt.Table.Selection);
                    // Ctrl+A left the cursor end at the mouse-up cell (1,2).
                    SendKeys.Send("{RIGHT}");
                },
                () =>
                {
                    // Right moved the cursor end from (1,2) to (2,2) and collapsed the selection
                    // to that single cell.
                    Assert.Equal(new Rectangle(2, 2, 1, 1), _tt.Table.Selection);
                    SendKeys.Send("+{DOWN}");
                },
                () =>
                {
                    // Shift+Down keeps (2,2) as the anchor and grows the selection to two rows.
                    Assert.Equal(new Rectangle(2, 2, 1, 2), _tt.Table.Selection);
                    // Released above the cells: the cursor stays at the last cell the drag reached.
                    _tt.Mouse("down", 150, 70);
                    _tt.Mouse("move", 250, 90);
                    // The drag runs from (1,3) to (2,4), so Left from (2,4) leaves the single cell
                    // (1,4).
                    _tt.Mouse("up", 250, -30);
                    SendKeys.Send("{LEFT}");
                },
                () => Assert.Equal(new Rectangle(1, 4, 1, 1), _tt.Table.Selection));
        }
    }
}
