using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Finds the cell of a DataGrid cell info and the row index of a cell (the slot table uses
    /// them for its selected and current cells).
    /// </summary>
    public static class DataGridHelper
    {
        /// <summary>
        /// The cell that shows the given item and column; null while it is not generated.
        /// </summary>
        public static DataGridCell GetCell(DataGridCellInfo cellInfo)
        {
            FrameworkElement cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
            {
                return cellContent.Parent as DataGridCell;
            }
            return null;
        }

        public static int GetRowIndex(DataGridCell cell)
        {
            DataGridRow row = DataGridRow.GetRowContainingElement(cell);
            return row.GetIndex();
        }
    }
}
