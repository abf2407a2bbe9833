/*
 * Fills a list of mock cells in set patterns for exercising a generic list. Each GenerateDebug
 * variant clears MockCells first, then adds a full rectangle, a grid with its first and last
 * columns empty, only those two columns, or a sparse diagonal. Cells are made with "row;column"
 * text plus an optional suffix, or with a given value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.Presentation.Controls.GenericList.Mock;

public class MockContent : ObservableObject, IGenericListContent
{
    public const string IconArrowDown = "arrow-down.png";
    public const string IconArrowUp = "arrow-up.png";
    /// <summary>
    /// Opaque red and blue, applied by GenerateDebug when setColor is true; every colored cell
    /// shares these two values.
    /// </summary>
    private readonly vsmPanel.Lib.Drawing.ColorArgb _red = new() { A = 255, R = 255, G = 0, B = 0 };
    private readonly vsmPanel.Lib.Drawing.ColorArgb _blue = new() { A = 255, R = 0, G = 0, B = 255 };

    #region IGenericContent Members

    public GenericListContentAction Type { get; set; }

    /// <summary>
    /// Builds a new array from MockCells on each read.
    /// </summary>
    public IGenericListCell[] Cells => MockCells.ToArray();
    public List<MockCell> MockCells { get; }

    #endregion

    public MockContent() => MockCells = new List<MockCell>();

    /// <summary>
    /// Loops run from startI and startJ up to, but not including, countRow and countColumn, so
    /// those act as end bounds: startJ 1 with countColumn 4 fills columns 1 to 3. A column listed
    /// in columnImage gets that dictionary's text and no postfix.
    /// </summary>
    public void GenerateDebug(int countRow, int countColumn, string postfix = null, int startI = 0, int startJ = 0, Dictionary<int, string> columnImage = null, bool setColor = false)
    {
        MockCells.Clear();
        for (int i = startI; i < countRow; i++)
        {
            for (int j = startJ; j < countColumn; j++)
            {
                var mc = columnImage != null && columnImage.ContainsKey(j) ? CreateCell_Custom(i, j, columnImage[j]) : CreateCell_String(i, j, postfix);
                if (setColor)
                {
                    mc.Background = _blue;
                    mc.Foreground = _red;
                }
                MockCells.Add(mc);
            }
        }
    }

    /// <summary>
    /// i from [0..i), j from [0..j)
    /// </summary>
    /// <param name="countRow">count{0..i-1}</param>
    /// <param name="countColumn">count{0..j-1}</param>
    public void GenerateDebug_Sparse_FistLastEmpty(int countRow, int countColumn, string postfix = null)
    {
        MockCells.Clear();
        // Columns run from 1 to countColumn - 2, so with countColumn 5, columns 0 and 4 stay
        // empty.
        GenerateDebug(countRow, countColumn - 1, postfix, 0, 1);
    }

    /// <summary>
    /// i from [0..i), j from [0..j)
    /// </summary>
    /// <param name="countRow">count{0..i-1}</param>
    /// <param name="countColumn">count{0..j-1}</param>
    public void GenerateDebug_Sparse_FistLastOnly(int countRow, int countColumn, string postfix = null)
    {
        MockCells.Clear();
        for (int i = 0; i < countRow; i++)
        {
            MockCells.Add(CreateCell_String(i, 0, postfix));
            // Two cells per row, at column 0 and at the last column; with countColumn 1 both land
            // in column 0.
            MockCells.Add(CreateCell_String(i, countColumn - 1, postfix));
        }
    }

    /// <param name="countRow">count{0..i-1}</param>
    /// <param name="countColumn">count{0..j-1}</param>
    public void GenerateDebug_SparseRow_Diagonal(int countRow, int countColumn)
    {
        MockCells.Clear();
        // Rows 1 to countRow - 2, skipping row 2, each get one cell at (i, i) if i < countColumn:
        // countRow 6 and countColumn 6 give (1,1), (3,3) and (4,4).
        for (int i = 1; i < countRow - 1; i++)
        {
            if (i != 2)
            {
                for (int j = 0; j < countColumn; j++)
                {
                    if (i == j)
                    {
                        MockCells.Add(CreateCell_String(i, j));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Text is "i;j", plus "_postfix" when a suffix is given: (2, 3, "x") gives "2;3_x".
    /// </summary>
    private static MockCell CreateCell_String(int i, int j, string postfix = null)
    {
        MockCell cell = new()
        {
            RowId = i,
            ColumnId = j,
            Value = $"{i};{j}",
        };
        if (!string.IsNullOrEmpty(postfix))
        {
            cell.Value += $"_{postfix}";
        }
        return cell;
    }

    private static MockCell CreateCell_Custom(int i, int j, string value)
    {
        var mock = new MockCell
        {
            RowId = i,
            ColumnId = j,
            Value = value,
        };
        return mock;
    }
}
