/*
 * Edits one RallazoInstrumentalResponse. Three radio buttons choose its kind, a button picks the
 * reference file, and a combobox lists the session's observations other than the active one as
 * references. Each handler writes into the response and raises OnStatusChanged only when the
 * stored value actually changes; losing focus on the note always raises it. Refresh rebuilds the
 * display and colours orange the input whose reference is not Complete. It runs only once the
 * control is loaded, so UserControl_Loaded calls it too.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using MilaVio.Common.Context;
using MilaVio.Common.Tools;

using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UserControl_response.xaml
    /// </summary>
    public partial class UserControl_response : UserControl
    {
        
        /// <summary>
        /// Both captured in the constructor before Refresh can recolour them, and restored whenever
        /// the current kind does not use that input.
        /// </summary>
        private Brush DefaultComboboxBackground { get; set; }
        private Brush DefaultButtonBackground { get; set; }

        /// <summary>
        /// Starts as an Empty response so the handlers have an object before SetResponse is called.
        /// </summary>
        protected RallazoInstrumentalResponse Response { get; set; }
        public event EventHandler OnStatusChanged;
        public UserControl_response()
        {
            this.Response = new RallazoInstrumentalResponse();

            InitializeComponent();

            LoadStrings();

            this.DefaultComboboxBackground = this.combobox_refObs.Background;
            this.DefaultButtonBackground = this.button_responseFile.Background;
        }

        private void LoadStrings()
        {
            this.radiobutton_empty.Content = MilaVio.Resources.Localization.RallazoStrings.UCResponse_noCorrection;
            this.radiobutton_file.Content = MilaVio.Resources.Localization.RallazoStrings.UCResponse_profile;
            this.radiobutton_obs.Content = MilaVio.Resources.Localization.RallazoStrings.UCResponse_reference;
            this.label_note.Content = MilaVio.Resources.Localization.RallazoStrings.UCResponse_note;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // initialisation de l'affichage
            this.Refresh();
        }

        private void NotifyStatusChanged()
        {

            if (this.OnStatusChanged != null)
                this.OnStatusChanged(this, new EventArgs());
        }

        /// <summary>
        /// Mise à jour de la source des données
        /// </summary>
        /// <param name="p_inResponse"></param>
        public void SetResponse(RallazoInstrumentalResponse p_inResponse)
        {
            // Reference comparison: setting the response already shown does nothing.
            if (this.Response != p_inResponse)
            {
                this.Response = p_inResponse;
                this.DataContext = this.Response;

                this.Refresh();
            }
        }

        /// <summary>
        /// mise à jour de l'affichage
        /// </summary>

        protected void Refresh()
        {
            if (this.IsLoaded == true)
            {
                // Setting IsChecked fires the matching Checked handler, which finds IRKind already
                // equal and does not notify.
                switch (this.Response.IRKind)
                {
                    case RallazoInstrumentalResponse.EInstrumentalResponseKind.Empty:
                        this.radiobutton_empty.IsChecked = true;
                        // gestion des couleurs explicites
                        this.button_responseFile.Background = this.DefaultButtonBackground;
                        this.combobox_refObs.Background = this.DefaultComboboxBackground;
                        break;

                    case RallazoInstrumentalResponse.EInstrumentalResponseKind.FileBased:
                        this.radiobutton_file.IsChecked = true;
                        // gestion des couleurs explicites
                        this.combobox_refObs.Background = this.DefaultComboboxBackground;
                        // The file button turns orange unless the path is non-empty and the file
                        // exists.
                        this.button_responseFile.Background = this.Response.Status_FileBased() == ERallazoStatus.Complete ? this.DefaultButtonBackground : Brushes.Orange;
                        break;

                    case RallazoInstrumentalResponse.EInstrumentalResponseKind.ObservationBased:

                        // A new list on each refresh, so the status check starts with no names
                        // recorded.
                        List<string> lstObsNameUsed = new List<string>() ;
                        this.radiobutton_obs.IsChecked = true;
                        // gestion des couleurs explicites
                        this.button_responseFile.Background = this.DefaultButtonBackground;
                        // Orange when the name is empty, not in the session, or the referenced
                        // observation's source data is not Complete.
                        this.combobox_refObs.Background = this.Response.Status_ObservationBased(ref lstObsNameUsed) == ERallazoStatus.Complete ? this.DefaultComboboxBackground : Brushes.Orange;
                        break;


                    // Reached only for a value outside the enum, such as a numeric Kind read from
                    // XML. The Empty radio is shown, but its handler changes the stored kind to
                    // Empty and notifies.
                    default:
                        this.radiobutton_empty.IsChecked = true;
                        break;
                }

                // mise à jour de la liste des observations du context, si la session est définie
                if (RallazoRunningContext.Instance.Session != null)
                {
                    // Clearing drops the selection and fires SelectionChanged with a null item,
                    // which the handler ignores, so the stored name survives the rebuild.
                    this.combobox_refObs.Items.Clear();

                    foreach (string strObsname in RallazoRunningContext.Instance.Session.OBSERVATIONS.Keys)
                    {
                        // on n'autorise pas l'observation active comme observation de référence (sinon referefe circulaire)
                        if (RallazoRunningContext.Instance.ActiveObservation == null || strObsname != RallazoRunningContext.Instance.ActiveObservation.Name)
                        {
                            // Selecting the stored name fires SelectionChanged again, but with an
                            // equal name, so nothing is notified. A stored name missing from the
                            // list leaves the selection empty and the name unchanged.
                            int iIdx = this.combobox_refObs.Items.Add(strObsname);
                            if (this.Response != null && this.Response.RefObservationName == strObsname)
                            {
                                this.combobox_refObs.SelectedIndex = iIdx;
                            }
                        }
                    }
                }




        
                if (this.Response != null)
                    this.Response.RefFileName = this.Response.RefFileName;               
                
     
            }
        }

        private void button_responseFile_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fiRepchoisi;
            // The session folder is the starting folder only when a session is loaded.
            string strInitialFolder = RallazoRunningContext.Instance.Session != null ? RallazoRunningContext.Instance.Session.Folder.FullName : "";
            // Only a confirmed choice whose full path differs from the current one changes
            // RefFileName and notifies.
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_All, false, strInitialFolder, out fiRepchoisi))
            {
                if (this.Response.RefFileName != fiRepchoisi.FullName)
                {
                    this.Response.RefFileName = fiRepchoisi.FullName;
                    NotifyStatusChanged();
                }
            }
        }

        private void combobox_refObs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null test covers the cleared list during Refresh. Choosing a name only stores
            // it; the kind is changed separately by the radio buttons.
            if (this.combobox_refObs.SelectedItem != null && this.Response.RefObservationName != this.combobox_refObs.SelectedItem.ToString())
            {
                this.Response.RefObservationName = this.combobox_refObs.SelectedItem.ToString();
                NotifyStatusChanged();
            }
        }

        /// <summary>
        /// Each radio handler stores its kind only if it differs, so Refresh setting IsChecked
        /// causes no notification.
        /// </summary>
        private void radiobutton_empty_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Response.IRKind != RallazoInstrumentalResponse.EInstrumentalResponseKind.Empty)
            {
                this.Response.IRKind = RallazoInstrumentalResponse.EInstrumentalResponseKind.Empty;
                NotifyStatusChanged();
            }
        }

        private void radiobutton_file_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Response.IRKind != RallazoInstrumentalResponse.EInstrumentalResponseKind.FileBased)
            {
                this.Response.IRKind = RallazoInstrumentalResponse.EInstrumentalResponseKind.FileBased;
                NotifyStatusChanged();
            }
        }

        private void radiobutton_obs_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Response.IRKind != RallazoInstrumentalResponse.EInstrumentalResponseKind.ObservationBased)
            {
                this.Response.IRKind = RallazoInstrumentalResponse.EInstrumentalResponseKind.ObservationBased;
                NotifyStatusChanged();
            }
        }

        private void textbox_note_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus always notifies, whether or not the note changed.
            NotifyStatusChanged();
        }

        private void textbox_note_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole note.
            if (e.ClickCount == 3)
                this.textbox_note.SelectAll();

        }
    }
}
