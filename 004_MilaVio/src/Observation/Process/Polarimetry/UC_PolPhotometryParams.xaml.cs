/*
 * Binds two spot editors and a photometry editor to the matching parts of a
 * ProcessParams_Polarimetry set through SetDataContext. An edit in any child is funneled into this
 * control's DataUpdated event, which is raised only while such an object is bound. SetColor passes
 * a color mode to all three children.
 */
using MilaVio.Observation.Process.Params;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Polarimetry {
    /// <summary>
    /// UC_PolPhotometryParams.xaml に対するロジック
    /// </summary>
    public partial class UC_PolPhotometryParams : System.Windows.Controls.UserControl {
        #region プロパティ
        // 偏光担当
        private ProcessParams_Polarimetry POLARIMETRY_PARAMS {
            // Null when DataContext is unset or holds another type.
            get { return DataContext as ProcessParams_Polarimetry; }
        }
        #endregion

        #region イベント
        public event EventHandler DataUpdated;
        #endregion

        public UC_PolPhotometryParams() {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e) {
            LoadStrings();

            // The three children share one handler, so an edit in any of them surfaces as a single
            // DataUpdated from this control.
            uc_spotA.DataUpdated += uc_data_DataUpdated;
            uc_spotB.DataUpdated += uc_data_DataUpdated;
            uc_data.DataUpdated += uc_data_DataUpdated;
        }

        public void NotifyDataUpdated() {
            if (DataUpdated != null) DataUpdated(this, new EventArgs());
        }

        private void LoadStrings() {

        }

        /// <summary>
        /// 各ユーザーコントロールに色を通知する
        /// </summary>
        /// <param name="workingToolColors">作業ツールの色</param>
        public void SetColor(bool workingToolColors) {
            uc_spotA.SetColor(workingToolColors);
            uc_spotB.SetColor(workingToolColors);
            uc_data.SetColor(workingToolColors);
        }

        public void SetDataContext(ProcessParams_Polarimetry polarimetryParams) {
            this.DataContext = polarimetryParams;

            // A null argument still replaces DataContext but returns before any child's
            // SetDataContext call.
            if (POLARIMETRY_PARAMS == null) return;

            // SpotA
            uc_spotA.SetDataContext(POLARIMETRY_PARAMS.SpotA);

            // SpotB
            uc_spotB.SetDataContext(POLARIMETRY_PARAMS.SpotB);

            // Photometry
            uc_data.SetDataContext(POLARIMETRY_PARAMS.PHOTOMETRY);
        }

        private void uc_data_DataUpdated(object sender, EventArgs e) {
            // Drops child edits while nothing is bound.
            if (POLARIMETRY_PARAMS == null) return;
            NotifyDataUpdated();
        }

    }
}
