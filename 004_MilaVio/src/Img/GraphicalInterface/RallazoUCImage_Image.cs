/*
 * Shows a bitmap in a WPF Image hosted in a Grid that stretches to fill its parent. The Image
 * keeps its native pixel size, is pinned to the top-left corner and scales with nearest-neighbour
 * sampling. The BitmapImage property reads and writes that Image's source, and the Grid is what
 * GetUIElement hands to the host.
 */
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MilaVio.Img.GraphicalInterface
{
    /// <summary>
    /// Objet permettant d'afficher l'image avec ses outils
    /// </summary>
    public class RallazoUCImage_Image : RallazoUCImage_Tool
    {
        #region public properties
        public Image m_winImage;
        #endregion public properties

        #region private members
        /// <summary>
        /// The General gui
        /// </summary>
        private Grid m_uiElement = new Grid();
        #endregion private members



        public override System.Windows.UIElement GetUIElement() { return m_uiElement; }
        
        /// <summary>
        /// Only a WriteableBitmap comes back from the getter. A null source or any other
        /// ImageSource type yields null, while the setter stores whatever value it is given.
        /// </summary>
        public WriteableBitmap BitmapImage
        {
            get
            {
                if (m_winImage.Source is WriteableBitmap)
                    return (WriteableBitmap)m_winImage.Source;
                return null;
            }

            set
            {
                m_winImage.Source = value;
            }
        }




        public RallazoUCImage_Image(TransformGroup group)
        {
            m_uiElement.VerticalAlignment = VerticalAlignment.Stretch;
            m_uiElement.HorizontalAlignment = HorizontalAlignment.Stretch;

            // With Stretch.None and top-left alignment, image pixel (0,0) sits at the Grid's
            // corner, so pixel positions line up with tool coordinates.
            m_winImage = new Image
            {
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Nearest-neighbour scaling keeps single pixels as sharp blocks when a transform
            // enlarges the image, instead of blending neighbouring pixels.
            RenderOptions.SetBitmapScalingMode(m_winImage, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(m_winImage, EdgeMode.Unspecified);

            m_uiElement.Children.Add(m_winImage);
        }


        public void OnImageChanged(object sender,RallazoImageEventArgs args)
        {
        }

    }



}
