/*
 * Dialog for choosing a reference star spectrum from several libraries and plotting it. The
 * Pickles, NOAO, UVES and Elodie lists come from the static string arrays below, while the two
 * MILES lists and the Calspec list are read from .lst files in the library default folder by
 * LoadBase. Each combo box handler turns its selection into a file name, stores a display label in
 * REF and calls SetReference. SetReference loads the file into IMAGE_REFERENCE and draws it in
 * uc_image. Each radio button handler reruns its combo box handler, so switching library reloads
 * that library's current selection. OK closes the dialog with success only if a spectrum is
 * loaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.IntensityReference
{
    /// <summary>
    /// One star entry parsed from a .lst catalogue line by LoadBase, stored as text fields; combo
    /// items keep it in DataContext.
    /// </summary>
    public class RefSpectrumBaseItem
    {
        public string nom = "";
        public string AD = "";
        public string DEC="";
        public string type="";
        public string magnitude="";

        //--------------------------------------------------------------
        //--------------------------------------------------------------
        public string StarName()
        {
            // For example, nom "HD1234" and type "G5V" give "HD1234  (G5V)", with two spaces
            // before the parenthesis.
            return nom + "  (" + type + ")";
        }
    }

    //=============================================================
    /// <summary>
    /// Logique d'interaction pour Window_ReferenceSpectrumSelection.xaml
    /// </summary>
    public partial class Window_ReferenceSpectrumSelection : Window
    {
        /// <summary>
        /// Last successfully loaded spectrum; null before any selection and after a failed load.
        /// </summary>
        public RallazoImageProcess IMAGE_REFERENCE;

        /// <summary>
        /// Label of the current selection, for example "Pickles: A0V", which SetReference also uses
        /// as the curve name.
        /// </summary>
        public string REF = "";

        /// <summary>
        /// Pickles entries are used whole to build the file name, so "A0V" maps to "P_A0V.dat".
        /// </summary>
        private static readonly string[] s_arSpectralType = { "A0I", "A0III", "A0IV", "A0V", "A2I", "A2V", "A3III", "A3V", "A5III", "A5V", "A7III", "A7V", "B0I", "B0V", "B1I", "B1V", "B2II", "B2IV", "B3I", "B3III", "B3V", "B5I", "B5II", "B5III", "B6IV", "B8I", "B8V", "B9III", "B9V", "F0I", "F0II", "F0III", "F0V", "F2II", "F2V", "F5I", "F5III", "F5IV", "F5V", "F6V", "F8I", "F8IV", "F8V", "G0I", "G0III", "G0IV", "G0V", "G2I", "G2IV", "G2V", "G5I", "G5II", "G5III", "G5IV", "G5V", "G8I", "G8III", "G8IV", "G8V", "K0III", "K0IV", "K0V", "K1III", "K1IV", "K2I", "K2III", "K2V", "K3I", "K3III", "K3IV", "K3V", "K4I", "K4III", "K4V", "K5III", "K5V", "K7V", "M0III", "M0V", "M1III", "M1V", "M2I", "M2III", "M2V", "M3II", "M3III", "M3V", "M4III", "M4V", "M5III", "M5V", "M6III", "M6V", "M7III", "M8III", "M9III", "O5V", "O8III", "O9V" };
        /// <summary>
        /// For NOAO, UVES and Elodie entries, only the text before the first space becomes the file
        /// key; the bracketed type is for display only.
        /// </summary>
        private static readonly string[] s_arNoa = { "HD224926 (B6IV)", "HD225132 (B9IV)", "HD358 (B8V)", "HD886 (B2IV)", "HD3360 (B2IV)", "HD11636 (A5V)", "HD18296 (B9III)", "HD27295 (B9IV)", "HD30614 (O9.5e)", "HD30739 (A0V)", "HD33904 (B9IV)", "HD34578 (A5II)", "HD36861 (O8III)", "HD38899 (B9IV)", "HD39283 (A2V)", "HD40183 (A2V)", "HD47105 (A0IV)", "HD51309 (B3Ib)", "HD56986 (F0IV)", "HD58946 (F0V)", "HD60179 (A0V)", "HD74280 (B3V)", "HD79469 (B9.5V)", "HD81937 (F0IV)", "HD87141 (F5V)", "HD87737 (A0Ib)", "HD89254 (F2III)", "HD97603 (A4V)", "HD98991 (F5III)", "HD100889 (B9.5V)", "HD103287 (A0V)", "HD106591 (A3V)", "HD114330 (A0IV)", "HD114642 (F5.5V)", "HD118098 (A3V)", "HD130109 (A0V)", "HD135742 (B8V)", "HD141003 (A3V)", "HD145502 (B2IV)", "HD149757 (O9V)", "HD152614 (B8V)", "HD153808 (A0V)", "HD161056 (B1.5V)", "HD161868 (A0V)", "HD166014 (B9V)", "HD167771 (O7III)", "HD177724 (A0V)", "HD177817 (B7V)", "HD184930 (B5III)", "HD193432 (B9IV)", "HD195810 (B6III)", "HD196867 (B9V)", "HD198001 (A1V)", "HD205637 (B3V)", "HD206165 (B3I)", "HD214923 (B8V)", "HD222439 (B9V)" };
        private static readonly string[] s_arUves = { "Aldebaran (K5III)", "Altair (A7V)", "Arcturus (K1.5III)", "Bellatrix (B2III)", "Castor (A2V)", "Procyon (F5IV)", "Regulus (B7V)", "Rigel (B8Iab)" };
        private static readonly string[] s_arElodie = { "Arcturus (K1.5III)", "Arcturus - H2O (K1.5III)", "Vega (A0V)", "Vega - H2O (A0V)", "Altair (A7V)", "Altair - H2O (A7V)", "Gamma Peg (B2IV)", "Gamma Peg - H2O (B2IV)" };

        /// <summary>
        /// Filled by LoadBase from miles.lst, miles2.lst and calspec.lst; each is an empty array
        /// when its file does not exist.
        /// </summary>
        private RefSpectrumBaseItem[] m_milesAll;
        private RefSpectrumBaseItem[] m_milesAB;
        private RefSpectrumBaseItem[] m_calspec;

        //---------------------------------------------------
        public Window_ReferenceSpectrumSelection()
        {
            InitializeComponent();
            LoadStrings();

            //---------------------------------------------------
            foreach (var item in s_arSpectralType)
            {
                combobox_pickles.Items.Add(new ComboBoxItem() { Content = item, DataContext = item });
            }
            //---------------------------------------------------
            foreach (var item in s_arNoa)
            {
                combobox_noao.Items.Add(new ComboBoxItem() { Content = item, DataContext = item });
            }
            //---------------------------------------------------
            foreach (var item in s_arUves)
            {
                combobox_uves.Items.Add(new ComboBoxItem() { Content = item, DataContext = item });
            }
            //---------------------------------------------------
            foreach (var item in s_arElodie)
            {
                combobox_elodie.Items.Add(new ComboBoxItem() { Content = item, DataContext = item });
            }
            //---------------------------------------------------
            try
            {
                // All three catalogues are read before any combo box is filled, so an exception in
                // any of these reads skips filling all three MILES and Calspec lists.
                LoadBase("miles.lst", out m_milesAll);
                LoadBase("miles2.lst", out m_milesAB);
                LoadBase("calspec.lst", out m_calspec);
                //---------------------------------------------------
                foreach (var item in m_milesAll)
                {
                    // The parsed item, not the display text, goes into DataContext, because the
                    // MILES and Calspec handlers read its nom field.
                    combobox_milesAll.Items.Add(new ComboBoxItem() { Content = item.StarName(), DataContext = item });
                }
                //---------------------------------------------------
                foreach (var item in m_milesAB)
                {
                    combobox_milesAB.Items.Add(new ComboBoxItem() { Content = item.StarName(), DataContext = item });
                }
                //---------------------------------------------------
                foreach (var item in m_calspec)
                {
                    combobox_calspec.Items.Add(new ComboBoxItem() { Content = item.StarName(), DataContext = item });
                }
            }
            catch (Exception e)
            {
            }
        }

        //--------------------------------------------------------------
        //--------------------------------------------------------------
        private void LoadStrings()
        {
            Title = RallazoStrings.WndStarRefSelector_Title;
            button_ok.Content = RallazoStrings.WndSeqSelector_buttonSelect;
            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
        }

        //--------------------------------------------------------------
        //--------------------------------------------------------------
        private bool LoadBase(string baseName, out RefSpectrumBaseItem[] p_baseRef)
        {
            // Setting an empty array first means the out parameter is never null, even when the
            // file is missing.
            p_baseRef = new RefSpectrumBaseItem[0];

            // If LibraryDefaultFolder is null, the ?. gives null and concatenation treats it as
            // empty, so the path becomes "\" plus the base name.
            string fname = RallazoConfig.INSTANCE.LibraryDefaultFolder?.ToString() + "\\" + baseName;

            // A missing file is not an error here: the caller gets the empty array and adds no
            // combo items.
            if (!File.Exists(fname)) return false;

            StreamReader sr = new StreamReader(fname);

            //--------------------------------
            string line;
            // First pass: count the non-blank lines so the array can be sized exactly before
            // parsing.
            int cpt = 0;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                cpt++;
            }
            sr.Close(); sr.Dispose();
            //----------------------------------
            p_baseRef = new RefSpectrumBaseItem[cpt];
            //----------------------------------
            char[] sep = new char[] { ' ', '\t' };
            string[] words;
            sr = new StreamReader(fname);
            cpt = 0;
            // Second pass: blank lines are skipped exactly as in the first pass, so cpt stays in
            // step with the array size.
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                //--------------------------------
                words = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                string nom= words[0];
                p_baseRef[cpt] = new RefSpectrumBaseItem();
                p_baseRef[cpt].nom = nom;
                string h = words[1];
                string m = words[2];
                string s = words[3];
                // Example: the line "HD1234 00 05 20.1 +45 13 42 G5V 6.2" gives AD "00:05:20.1"
                // and DEC "+45:13:42".
                p_baseRef[cpt].AD = h + ":" + m + ":" + s;
                h = words[4];
                m = words[5];
                s = words[6];
                p_baseRef[cpt].DEC = h + ":" + m + ":" + s;
                // Extra fields after the ninth are ignored.
                p_baseRef[cpt].type = words[7];
                p_baseRef[cpt].magnitude = words[8];
                cpt++;
            }
            sr.Close(); sr.Dispose();
            return true;
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void SetReference(string profilName)
        {
            string fname = RallazoConfig.INSTANCE.LibraryDefaultFolder?.ToString() + "\\" + profilName;
            if (IMAGE_REFERENCE == null)
                IMAGE_REFERENCE = new RallazoImageProcess();
            // The same RallazoImageProcess instance is reused across selections; only a failed load
            // discards it.
            if (!IMAGE_REFERENCE.Load(fname, true))
            {
                // The final true argument is passed to the logger along with the message and
                // level.
                RallazoLogger.LogError("Failed to load reference spectrum " + fname, LogLevel.Basic, true);
                // Clearing both the reference and the plot means a failed load leaves nothing
                // selected, and OK then cannot succeed.
                IMAGE_REFERENCE = null;
                uc_image.RemoveAll();
            }
            else
            {
                // Curve slot 0 is reused, so each new selection replaces the previous plotted
                // reference.
                uc_image.SetCurve(0, IMAGE_REFERENCE, Brushes.OrangeRed, REF, EAduUnit.Unknown, true);
            }
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Success depends only on whether the last selection loaded; for a dialog opened with
            // ShowDialog, setting DialogResult also closes it.
            DialogResult = IMAGE_REFERENCE != null;
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //======================================================================
        //Pickles
        //======================================================================
        private void combobox_pickles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_pickles.SelectedItem == null)
                return;
            // SelectedItem is cast back to the ComboBoxItem built in the constructor; its
            // DataContext holds the raw spectral type string.
            string sp = (combobox_pickles.SelectedItem as ComboBoxItem).DataContext.ToString().Trim();
            // For example, "B2IV" gives "P_B2IV.dat", resolved against the library folder in
            // SetReference.
            string sProfilName = "P_" + sp + ".dat";
            if (REF != sp)
            {
                // REF is updated before SetReference because SetReference uses it as the curve
                // label.
                REF = "Pickles: " + sp;
                SetReference(sProfilName);
                radiobutton_pickles.IsChecked = true;
            }
        }

        //======================================================================
        //NOA
        //======================================================================
        private void combobox_noao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_noao.SelectedItem == null)
                return;
            // Split() with no arguments splits on whitespace, so "HD358 (B8V)" gives "HD358", and
            // the file becomes "HD358.dat".
            string sp = (combobox_noao.SelectedItem as ComboBoxItem).DataContext.ToString().Split()[0].Trim();
            string sProfilName = sp + ".dat";
            if (REF != sp)
            {
                REF = "NOAO: " + sp;
                SetReference(sProfilName);
                radiobutton_noao.IsChecked = true;
            }
        }

        //======================================================================
        //UVES
        //======================================================================
        private void combobox_uves_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_uves.SelectedItem == null)
                return;
            string sp = (combobox_uves.SelectedItem as ComboBoxItem).DataContext.ToString().Split()[0].Trim();
            // For example, "Aldebaran (K5III)" gives "uves_Aldebaran.dat".
            string sProfilName = "uves_" + sp + ".dat";
            if (REF != sp)
            {
                REF = "UVES: " + sp;
                SetReference(sProfilName);
                radiobutton_uves.IsChecked = true;
            }
        }

        //======================================================================
        //ELOGDIE
        //======================================================================
        private void combobox_elodie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_elodie.SelectedItem == null)
                return;
            string sp = (combobox_elodie.SelectedItem as ComboBoxItem).DataContext.ToString().Split()[0].Trim();
            // For example, "Vega (A0V)" gives "elodie_Vega.dat".
            string sProfilName = "elodie_" + sp + ".dat";
            if (REF != sp)
            {
                REF = "Elodie: " + sp;
                SetReference(sProfilName);
                radiobutton_elodie.IsChecked = true;
            }
        }

        //======================================================================
        //MILES ALL
        //======================================================================
        private void combobox_milesAll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_milesAll.SelectedItem == null)
                return;
            // The name comes from the parsed catalogue item rather than the displayed text, which
            // also contains the type.
            string sp = ((combobox_milesAll.SelectedItem as ComboBoxItem).DataContext as  RefSpectrumBaseItem).nom.Trim();
            // MILES spectra are .fit files with an "m_" prefix; the all-stars list and the AB list
            // use the same naming.
            string sProfilName = "m_" + sp + ".fit";
            if (REF != sp)
            {
                REF = "Miles " + sp;
                SetReference(sProfilName);
                radiobutton_milesAll.IsChecked = true;
            }
        }

        //======================================================================
        //MILES AB
        //======================================================================
        private void combobox_milesAB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_milesAB.SelectedItem == null)
                return;
            string sp = ((combobox_milesAB.SelectedItem as ComboBoxItem).DataContext as RefSpectrumBaseItem).nom.Trim();
            string sProfilName = "m_" + sp + ".fit";
            if (REF != sp)
            {
                REF = "Miles AB: " + sp;
                SetReference(sProfilName);
                radiobutton_milesAB.IsChecked = true;
            }
        }

        //======================================================================
        //Calspec
        //======================================================================
        private void combobox_calspec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_calspec.SelectedItem == null)
                return;
            string sp = ((combobox_calspec.SelectedItem as ComboBoxItem).DataContext as RefSpectrumBaseItem).nom.Trim();
            // Calspec files use a "c_" prefix, so an entry named X loads "c_X.fit".
            string sProfilName = "c_" + sp + ".fit";
            if (REF != sp)
            {
                REF = "Calspec: " + sp;
                SetReference(sProfilName);
                radiobutton_calspec.IsChecked = true;
            }
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_pickles_Checked(object sender, RoutedEventArgs e)
        {
            // Passes null event arguments, which the combo box handler never reads; with no
            // selection it returns at once, so checking an empty library loads nothing.
            combobox_pickles_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_noao_Checked(object sender, RoutedEventArgs e)
        {
            // Reloads the current NOAO selection when this radio button is checked.
            combobox_noao_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_uves_Checked(object sender, RoutedEventArgs e)
        {
            combobox_uves_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_elodie_Checked(object sender, RoutedEventArgs e)
        {
            combobox_elodie_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_milesAll_Checked(object sender, RoutedEventArgs e)
        {
            // Reloads the current MILES selection when this radio button is checked.
            combobox_milesAll_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_milesAB_Checked(object sender, RoutedEventArgs e)
        {
            combobox_milesAB_SelectionChanged(sender, null);
        }

        //---------------------------------------------------------------
        //---------------------------------------------------------------
        private void radiobutton_calspec_Checked(object sender, RoutedEventArgs e)
        {
            // Reloads the current Calspec selection when this radio button is checked.
            combobox_calspec_SelectionChanged(sender, null);
        }
    }
}
