/*
 * Combines a named-set selector and a value editor so that both always show the same crop, and
 * forwards a change from either one as its own event. SetCrop pushes an outside crop into both
 * children. When one child reports a change, the other child receives the new crop and
 * CroppingValuesChanged is raised again with that child as sender.
 */
using System;
using System.Windows.Controls;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Class for cropping image
    /// </summary>
    public partial class UC_CropEditor : UserControl
    {
        #region Event

        /// <summary>
        /// Raised with the child control as sender, not this editor. It is invoked directly, so a
        /// handler must be attached before either child reports a change, or the call throws
        /// NullReferenceException.
        /// </summary>
        public event EventHandler<ImageCroppingParameters> CroppingValuesChanged;
        #endregion
        #region Properties

        /// <summary>
        /// Holds the very instance received from SetCrop or a child event; no copy is made.
        /// </summary>
        private ImageCroppingParameters Crop { get; set; } = new ImageCroppingParameters();

        #endregion

        #region Constructor

        /// <summary>
        /// "Constructor"
        /// </summary>
        public UC_CropEditor()
        {
            InitializeComponent();
            // These subscriptions follow InitializeComponent because the child controls are
            // created there.
            ucCropSelector.CroppingValuesChanged += OnUcCropSelector_ValuesChanged;
            ucCrop.CroppingValuesChanged += OnUcCrop_ValuesChanged;

        }

        

        #endregion
        public void SetCrop(ImageCroppingParameters crop)
        {
            // The same instance is shared with both children.
            Crop = crop;
            ucCropSelector.SetCrop(crop);
            ucCrop.SetCrop(crop);
          
        }
        private void OnUcCropSelector_ValuesChanged(object sender, ImageCroppingParameters e)
        {
            // Only the other child is updated, so the child that raised the change is not sent its
            // own value back.
            Crop = e;
            ucCrop.SetCrop(Crop);
            CroppingValuesChanged(sender, e);
        }
        private void OnUcCrop_ValuesChanged(object sender, ImageCroppingParameters e)
        {
            Crop = e;
            ucCropSelector.SetCrop(Crop);
            CroppingValuesChanged(sender, e);
        }
    }
}
