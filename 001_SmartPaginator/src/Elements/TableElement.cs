/*
 * Converts a flow-document Table into a Border around a Grid of CellElements, and splits it across
 * pages row by row. Construction imports the column widths, then walks every row group and row. It
 * places each cell in the first free column and records in CellMatrix every grid position the cell
 * covers, spans included. Harvest is called once per page with the shared HarvestingContext: it
 * skips rows whose cells are all finished, adds rows while each newly starting cell's minimum
 * height fits, and harvests each cell into a fresh table copy whose rows are renumbered from 0.
 * Row backgrounds are kept per original row and copied for the rows placed on each page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    public class TableElement : Border, IBlockElement
    {
        #region Private Members

        /// <summary>
        /// Number of grid rows covered by cells, including rows reached only through row spans.
        /// </summary>
        private int _rowCount;
        private List<Brush> _rowBackgrounds;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an empty table shell with the source's border, background and a margin from
        /// BlockHelper computed with no previous block. Cells and rows are added afterwards, by
        /// ImportRows or by Harvest.
        /// </summary>
        protected TableElement(Table source)
        {
            Source = source;
            Cells = new ObservableCollection<CellElement>();
            TableGrid = new Grid();
            CellMatrix = new Dictionary<Point, CellElement>();

            Child = TableGrid;

            BorderBrush = source.BorderBrush;
            BorderThickness = source.BorderThickness;
            Background = source.Background;

            Margin = BlockHelper.GetAdjustedMargin(null, this, Source.Margin);

            RowBackgrounds = new List<Brush>();
        }

        public TableElement(Table source, IElementFactory factory)
            : this(source)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            ImportColumns();
            ImportRows(factory);
        }

        #endregion

        #region Public Properties

        public Table Source { get; private set; }

        public ObservableCollection<CellElement> Cells { get; private set; }

        protected Grid TableGrid { get; private set; }

        /// <summary>
        /// Maps each (column, row) position to the cell covering it. A spanning cell appears under
        /// every position it covers, which is how GetCellAt detects occupied places and row-spanned
        /// cells.
        /// </summary>
        protected Dictionary<Point, CellElement> CellMatrix { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Expects a CellElement whose row and column are already set, since UpdateCellMatrix reads
        /// them. Each cell gets half the cell spacing on every side, so neighbours end up one
        /// spacing apart. Example: a CellSpacing of 2 gives a margin of 1.
        /// </summary>
        public virtual void AddChildElement(UIElement child)
        {
            CellElement cellElement = child as CellElement;

            Cells.Add(cellElement);
            TableGrid.Children.Add(cellElement);

            cellElement.Margin = new Thickness(Source.CellSpacing / 2);

            UpdateCellMatrix(cellElement);
        }

        /// <summary>
        /// The copy has the same column widths and ColumnCount but no rows, cells or row
        /// backgrounds. Harvest fills those for one page.
        /// </summary>
        public virtual IBlockElement GetEmptyCopy()
        {
            TableElement copy = new TableElement(Source);

            // Copy the columns
            foreach (ColumnDefinition column in TableGrid.ColumnDefinitions)
            {
                ColumnDefinition myColumn = new ColumnDefinition();
                myColumn.Width = column.Width;
                copy.TableGrid.ColumnDefinitions.Add(myColumn);
            }
            copy.ColumnCount = ColumnCount;

            return copy;
        }

        /// <summary>
        /// Returns the height left after placing the margin, the top border and every row that
        /// fits. harvestedElement is always a new table copy, possibly with no rows.
        /// </summary>
        public virtual double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement)
        {
            // Partial means some element below this table in the logical tree was finished on an
            // earlier page while the table itself was not.
            bool partial = context.IsPartiallyHarvested(this);

            // Only a fresh table that sits directly on the page and follows another block is
            // pushed whole to the next page. A continued table never breaks before itself.
            if (Source.BreakPageBefore && PageElement.IsDirectChild(this) && !partial)
            {
                if (previousElement != null)
                {
                    harvestedElement = null;
                    return remainingHeight;
                }
            }

            Thickness margin;
            if (!partial)
            {
                margin = BlockHelper.GetAdjustedMargin(previousElement, this, Source.Margin);
            }
            else
            {
                // Calculate the adjusted margin, but event if we have a previous element we
                // don't apply it because a partial table doesn't get a top margin.
                margin = BlockHelper.GetAdjustedMargin(null, this, Source.Margin);
                margin.Top = 0;
            }

            // We change the available height because of the margin
            remainingHeight -= margin.Top;

            // Prepare the border for the harvested table
            Thickness border;
            // The bottom border stays 0 until the last row has been placed.
            if (!partial)
                border = new Thickness(BorderThickness.Left, BorderThickness.Top, BorderThickness.Right, 0);
            else// Partial tables don't have a top-border
                border = new Thickness(BorderThickness.Left, 0, BorderThickness.Right, 0);

            remainingHeight -= border.Top;

            harvestedElement = GetEmptyCopy();
            TableElement harvestedTable = harvestedElement as TableElement;
            harvestedElement.Margin = margin;

            // Height each original cell used on this page. A cell spanning several rows is
            // harvested only once, and its height is shared out when its last row is reached.
            Dictionary<CellElement, double> fulfilledCells = new Dictionary<CellElement, double>();
            List<double> rowHeights = new List<double>();
            int firstHarvestedRow = -1;

            for (int row = 0; row < RowCount; row++)
            {
                // Rows finished on earlier pages are skipped, so the first row of this page is the
                // first unfinished one.
                if (IsFullyHarvested(row, context))
                    continue;

                // A row is placed only when every cell starting on it can fit its minimum.
                // Otherwise the loop stops and the rest of the table waits for the next page.
                if (CheckIfRowFits(row, remainingHeight, context))
                {
                    #region The row fits in the remaining height

                    // Mark the first harvested row since we have to calculate the index
                    // of the first row of the harvested table based on this row.
                    if (firstHarvestedRow == -1)
                        firstHarvestedRow = row;

                    double maxHeight = 0;

                    for (int column = 0; column < ColumnCount; column++)
                    {
                        CellElement cell = this.GetCellAt(column, row);

                        if (cell == null)
                            continue;

                        if (!fulfilledCells.ContainsKey(cell))
                        {
                            IBlockElement harvestedCell;
                            // The cell's used height is how far the remaining height drops. Every
                            // cell of a row starts from the same remainingHeight, because the
                            // cells sit side by side.
                            double cellHeight = remainingHeight - cell.Harvest(context, remainingHeight, null, out harvestedCell);

                            // Remember that in this row we harvested this cell so in the next
                            // rows we know the offset between the last harvested row and the
                            // current row of the original table.
                            fulfilledCells.Add(cell, cellHeight);

                            CellElement harvestedCellElement = harvestedCell as CellElement;
                            // Row and span are rebased to this page: the row counts from the first
                            // placed row, and the span covers only the rows from here to the
                            // cell's last row. Example: with firstHarvestedRow 3, a cell at row 2
                            // spanning 3 rows met at row 3 gets row 0 and span 2.
                            int cellRow = row - firstHarvestedRow;
                            int rowSpan = Grid.GetRowSpan(cell) + Grid.GetRow(cell) - row; 
                            Grid.SetRow(harvestedCellElement, cellRow);
                            Grid.SetRowSpan(harvestedCellElement, rowSpan);

                            harvestedTable.AddChildElement(harvestedCellElement);
                        }

                        int currentRowSpan = Grid.GetRowSpan(cell);
                        int currentCellRow = Grid.GetRow(cell);

                        if (currentCellRow + currentRowSpan - 1 == row)
                        {
                            // Only process the height if the cell ends on this row
                            double height = fulfilledCells[cell];
                            // Subtracts the heights of the rows already placed under this spanning
                            // cell, leaving what it needs in its last row. Example: a cell that
                            // used 90 over three rows whose earlier rows took 30 and 25 leaves 35.
                            for (int i = 1; i < currentRowSpan; i++)
                            {
                                if (rowHeights.Count >= i)
                                {
                                    height -= rowHeights[rowHeights.Count - i];
                                }
                            }

                            // By substracting the height of the rows with spanned
                            // heights, we do respect only the remaining height of
                            // a cell and hence the remaining height of the row.

                            if (height > maxHeight)
                                maxHeight = height;
                        }
                    }

                    // Cell spacing is added once per row, on top of the tallest cell ending in it.
                    // A row where no cell ends takes only the spacing.
                    maxHeight += Source.CellSpacing;
                    rowHeights.Add(maxHeight);

                    remainingHeight -= maxHeight;
                    #endregion
                }
                else
                {
                    // The row does not fit in the remaining height
                    break;
                }
            }

            // The copy's row count is the number of grid rows that its AddChildElement calls
            // created.
            harvestedTable.RowCount = harvestedTable.TableGrid.RowDefinitions.Count;

            // The table is finished once its last row is. Only then does the piece get the
            // source's bottom border.
            if (IsFullyHarvested(RowCount - 1, context))
            {
                border.Bottom = Source.BorderThickness.Bottom;
                context.MarkAsFullyHarvested(this);
            }

            harvestedTable.BorderThickness = border;

            // Backgrounds are copied from the original rows, starting at the first placed row.
            // When no row was placed, none are copied.
            if (firstHarvestedRow != -1)
            {
                for (int i = 0; i < harvestedTable.RowCount; i++)
                {
                    harvestedTable.RowBackgrounds.Add(this.RowBackgrounds[i + firstHarvestedRow]);
                }
            }

            harvestedTable.DrawBackground();

            return remainingHeight;
        }

        /// <summary>
        /// A row is finished when every cell covering it, including cells spanning into it, is
        /// finished. A row with no cells counts as finished.
        /// </summary>
        private bool IsFullyHarvested(int row, HarvestingContext context)
        {
            for (int column = 0; column < ColumnCount; column++)
            {
                CellElement cell = this.GetCellAt(column, row);
                if (cell != null && !context.IsFullyHarvested(cell))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks only cells that start on this row and have not begun harvesting. Cells spanning
        /// down from the row above, or continuing from an earlier page, are not checked again.
        /// </summary>
        private bool CheckIfRowFits(int row, double remainingHeight, HarvestingContext context)
        {
            for (int column = 0; column < ColumnCount; column++)
            {
                CellElement cell = this.GetCellAt(column, row);
                if (cell == null)
                    continue;// Cell is not defined on this part of the grid

                CellElement cellOnPreviousRow = null;
                if (row > 0)
                    cellOnPreviousRow = this.GetCellAt(column, row - 1);

                if (cell == cellOnPreviousRow)
                    continue;// Cell is a RowSpan of a previous cell

                if (context.HasStartedHarvesting(cell))
                    continue;// This cell already partially harvested its content on a previous page.

                double minHeight = cell.CalculateMinHeight();
                if (minHeight > remainingHeight)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A NaN bottom margin in the source means one line height. Otherwise the element's Margin
        /// is used.
        /// </summary>
        public virtual double CalculateBottomMargin()
        {
            if (double.IsNaN(Source.Margin.Bottom))
                return Source.GetLineHeight();
            else
                return Margin.Bottom;
        }

        /// <summary>
        /// Same rule as CalculateBottomMargin, applied to the top margin.
        /// </summary>
        public virtual double CalculateTopMargin()
        {
            if (double.IsNaN(Source.Margin.Top))
                return Source.GetLineHeight();
            else
                return Margin.Top;
        }

        public double CalculateHeight()
        {
            if (!double.IsNaN(Height))
                return Height;
            else
                return CalculateContentHeight();
        }

        /// <summary>
        /// Always 0, so CalculateHeight gives 0 unless Height is set.
        /// </summary>
        public double CalculateContentHeight()
        {
            double total = 0;
            return total;
        }

        public virtual double CalculateMinHeight()
        {
            return 0;
        }

        /// <summary>
        /// Copies each TableColumn width into a grid column. When no column uses star sizing, every
        /// Auto column becomes 1*, so the Auto columns share the width equally. If any column is
        /// star-sized, Auto columns stay Auto.
        /// </summary>
        protected void ImportColumns()
        {
            TableGrid.ColumnDefinitions.Clear();
            bool hasStarColumn = false;
            foreach (TableColumn column in Source.Columns)
            {
                ColumnDefinition myColumn = new ColumnDefinition();
                myColumn.Width = column.Width;
                if (column.Width.GridUnitType == GridUnitType.Star)
                    hasStarColumn = true;//>= 1 column's width = star type
                TableGrid.ColumnDefinitions.Add(myColumn);
            }

            ColumnCount = Source.Columns.Count;

            if (!hasStarColumn)
            {
                foreach (ColumnDefinition column in TableGrid.ColumnDefinitions)
                {
                    // Auto width means equal spacing
                    if (column.Width == GridLength.Auto)
                        column.Width = new GridLength(1, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Numbers rows continuously across all row groups. Each cell goes to the next column not
        /// already covered by a row span from above or by an earlier cell in the row. Example: if
        /// row 1 column 0 is covered by a cell spanning down from row 0, the first cell of row 1
        /// lands in column 1. A column past the table's column count throws ArgumentException.
        /// </summary>
        protected void ImportRows(IElementFactory factory)
        {
            TableGrid.RowDefinitions.Clear();

            int row = 0;

            foreach (TableRowGroup group in Source.RowGroups)
            {
                foreach (TableRow tableRow in group.Rows)
                {
                    int column = 0;

                    foreach (TableCell cell in tableRow.Cells)
                    {
                        CellElement cellElement = GetCellAt(column, row);

                        // If the cell is already defined then find the next free cell place
                        while (cellElement != null)
                        {
                            column++;
                            cellElement = GetCellAt(column, row);
                        }

                        if (column >= Source.Columns.Count)
                            throw new ArgumentException("The table defines more cells that can fit on row " + row.ToString());

                        // Create a cell element
                        cellElement = new CellElement(cell, factory);

                        Grid.SetRow(cellElement, row);
                        Grid.SetColumn(cellElement, column);

                        AddChildElement(cellElement);
                    }
                    // Remember the background color of the row
                    if (tableRow.Background != null)
                        RowBackgrounds.Add(tableRow.Background);
                    else
                        RowBackgrounds.Add(group.Background);

                    row++;
                }
            }
        }

        /// <summary>
        /// Returns null for positions no cell covers, including columns past the table.
        /// </summary>
        public CellElement GetCellAt(int column, int row)
        {
            Point point = new Point(column, row);
            if (!CellMatrix.ContainsKey(point))
                return null;
            else
                return CellMatrix[point];
        }

        /// <summary>
        /// Registers the cell under every (column, row) it covers and raises RowCount to one past
        /// its last spanned row. It adds one Auto grid row when the cell's start row has none yet,
        /// and a position already taken throws InvalidOperationException.
        /// </summary>
        private void UpdateCellMatrix(CellElement cellElement)
        {
            int row = Grid.GetRow(cellElement);
            int rowSpan = Grid.GetRowSpan(cellElement);

            if (TableGrid.RowDefinitions.Count <= row)
            {
                RowDefinition tableRow = new RowDefinition();
                tableRow.Height = GridLength.Auto;
                TableGrid.RowDefinitions.Add(tableRow);
            }

            while (rowSpan > 0)
            {
                int column = Grid.GetColumn(cellElement);
                int colSpan = Grid.GetColumnSpan(cellElement);

                while (colSpan > 0)
                {
                    Point point = new Point(column, row);

                    if (CellMatrix.ContainsKey(point))
                        throw new InvalidOperationException(String.Format("Table already contains a cell at ({0}, {1})", column, row));

                    CellMatrix[point] = cellElement;

                    colSpan--;
                    column++;
                }

                rowSpan--;
                row++;
            }

            if (RowCount < row)
                RowCount = row;
        }

        /// <summary>
        /// Inserts background borders at index 0 of the grid's children so they draw beneath the
        /// cells. Column backgrounds are inserted last and so sit below the row backgrounds.
        /// </summary>
        protected void DrawBackground()
        {
            for (int i = 0; i < RowBackgrounds.Count; i++)
            {
                Brush brush = RowBackgrounds[i];

                if (brush != null)
                {
                    Border tableRowBackground = new Border();
                    tableRowBackground.Background = brush;
                    Grid.SetRow(tableRowBackground, i);
                    Grid.SetColumnSpan(tableRowBackground, TableGrid.ColumnDefinitions.Count);
                    TableGrid.Children.Insert(0, tableRowBackground);
                }
            }

            for (int i = 0; i < Source.Columns.Count; i++)
            {
                TableColumn column = Source.Columns[i];
                if (column.Background != null)
                {
                    Border tableColumnBackground = new Border();
                    tableColumnBackground.Background = column.Background;
                    Grid.SetColumn(tableColumnBackground, i);
                    Grid.SetRowSpan(tableColumnBackground, TableGrid.RowDefinitions.Count);
                    TableGrid.Children.Insert(0, tableColumnBackground);
                }
            }
        }
        #endregion

        #region Protected Properties

        public int RowCount
        {
            get { return _rowCount; }
            private set { _rowCount = value; }
        }

        public List<Brush> RowBackgrounds
        {
            get { return _rowBackgrounds; }
            set { _rowBackgrounds = value; }
        }

        #endregion

        #region Protected Methods

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        #endregion

        #region Implementation of IBlockElement

        Thickness IBlockElement.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }


        #endregion

        /// <summary>
        /// Set from the source's column count by ImportColumns and copied into empty copies. The
        /// row loops in Harvest use it.
        /// </summary>
        public int ColumnCount { get; private set; }
    }
}
