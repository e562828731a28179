/*
 * Displays the rows of a FITS binary table in a list view, with one grid column per column
 * definition. SetFitHDU stores the header and table, rebuilds the columns and then fills the rows.
 * UpdateView on its own only refreshes rows, so the columns must already match the current table.
 * Each row is a list of strings that the columns read by position.
 */
using FITS;
using FITS.BinTable;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MilaVio.Img.Format
{
    /// <summary>
    /// Logique d'interaction pour UserControl_FitsDataBinTableEditor.xaml
    /// </summary>
    public partial class UserControl_FitsDataBinTableEditor : UserControl
    {
        public FitsHeader FIT_HEADER { get; set; }

        FitsDataBinTable m_binTable = new FitsDataBinTable();
        public FitsDataBinTable FIT_BINTABLE { get { return m_binTable; } set { m_binTable = value; } }

        public UserControl_FitsDataBinTableEditor()
        {
            InitializeComponent();
        }

        public void SetFitHDU(FitsHeader header, FitsDataBinTable binTable)
        {
            FIT_HEADER = header;
            FIT_BINTABLE = binTable;

            GridView gview = listview_main.View as GridView;
            // Old columns are removed, so loading another table does not keep the previous table's
            // headers.
            gview.Columns.Clear();

            // The first column has no header and binds to [0]. Each definition then takes the next
            // index, so three definitions give the bindings [0] to [3].
            int col_idx = 0;
            gview.Columns.Add(new GridViewColumn()
            {
                Header = "",
                DisplayMemberBinding = new Binding(string.Format("[{0}]", col_idx++)),
                Width = Double.NaN
            });
            foreach (var colDef in binTable.ColumnsDefinition)
            {
                // The column header is the column's TTYPE name from its definition.
                gview.Columns.Add(new GridViewColumn()
                {
                    Header = colDef.TTYPE,
                    DisplayMemberBinding = new Binding(string.Format("[{0}]", col_idx++)),
                    Width = Double.NaN
                });
            }

            UpdateView();
        }

        public void UpdateView()
        {
            // Rows are rebuilt from scratch on each call. Each row's string list is matched to the
            // columns by position.
            listview_main.Items.Clear();
            foreach (var row in FIT_BINTABLE.Rows)
            {
                List<string> cols = row.GetRowStrings(FIT_BINTABLE.ColumnsDefinition);
                listview_main.Items.Add(cols);
            }
        }
    }
}
