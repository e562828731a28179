/*
 * Shows the keywords of one FITS header as a list with three columns: key, value and comment. The
 * constructor adds the columns, and each one binds by property name to the nested row type.
 * Assigning the header property clears the list and refills it from the header's key dictionary.
 * Until a header is assigned the list stays empty, because the default header is never rendered.
 */
using FITS;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MilaVio.Img.Format
{
    /// <summary>
    /// Logique d'interaction pour UserControl_FitHeader.xaml
    /// </summary>
    public partial class UserControl_FitHeader : UserControl
    {
        FitsHeader m_fitHeader = new FitsHeader();
        /// <summary>
        /// Every assignment replaces the held header and at once rebuilds the rows. Reading it just
        /// returns the held instance.
        /// </summary>
        public FitsHeader FIT_HEADER { get { return m_fitHeader; } set { m_fitHeader = value; UpdateView(); } }

        public UserControl_FitHeader()
        {
            InitializeComponent();

            // The XAML must give listview_main a GridView as its View, because the three columns
            // are appended to it.
            GridView gridViewConfig = (listview_main.View as GridView);
            GridViewColumn colKey = new GridViewColumn()
            {
                Header = RallazoStrings.UC_FitHeader_ColKey,
                DisplayMemberBinding = new Binding("FIT_KEY"),
                Width = Double.NaN
            };
            GridViewColumn colValue = new GridViewColumn()
            {
                Header = RallazoStrings.UC_FitHeader_ColValue,
                DisplayMemberBinding = new Binding("FIT_VALUE"),
                Width = Double.NaN
            };
            GridViewColumn colComment = new GridViewColumn()
            {
                Header = RallazoStrings.UC_FitHeader_ColComment,
                DisplayMemberBinding = new Binding("FIT_COMMENT"),
                Width = Double.NaN
            };

            gridViewConfig.Columns.Add(colKey);
            gridViewConfig.Columns.Add(colValue);
            gridViewConfig.Columns.Add(colComment);
        }

        /// <summary>
        /// Row object for the list. Each property is the source for the column bound to its name.
        /// </summary>
        public class FitElem
        {
            public string FIT_KEY { get; set; }
            public string FIT_VALUE { get; set; }
            public string FIT_COMMENT { get; set; }
        }

        private void UpdateView()
        {
            // Clearing first stops a second assignment from piling rows on top of the old ones.
            listview_main.Items.Clear();

            foreach (string key in m_fitHeader.DIC_FITS_KEYS.Keys)
            {
                // Rows appear in the dictionary's enumeration order, one per key, with the value
                // turned into text by the key itself.
                var elem = new FitElem() { FIT_KEY = key, FIT_VALUE = m_fitHeader.DIC_FITS_KEYS[key].GetValueString(), FIT_COMMENT = m_fitHeader.DIC_FITS_KEYS[key].COMMENT };
                listview_main.Items.Add(elem);
            }
        }
    }
}
