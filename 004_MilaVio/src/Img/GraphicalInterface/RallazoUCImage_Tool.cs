/*
 * Provides the base class for the image overlay tools. It stores the area size given to Init,
 * clamps mouse positions to that area, and raises a values-changed event for listeners. Subclasses
 * override GetUIElement and the mouse hooks; the hooks return true when a subclass takes the
 * input. Show and Hide record a visibility flag that subclasses extend with their own elements.
 * Init has to run before positions are clamped, because m_maxToolSize stays at 0 by 0 until then.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MilaVio.Img.GraphicalInterface
{
    /// <summary>
    /// Controle gérant les outils graphiques sur un ucImage, comme le rectangle de 
    /// selection, le mode zoome
    /// </summary>
    public class RallazoUCImage_Tool
    {
        #region public member


        /// <summary>
        /// Defaults to true in the constructor. Only the band selection tool reads it, before
        /// starting a drag.
        /// </summary>
        public bool CAN_SUGGEST_TOOL
        {
            get;
            set;
        }
        #endregion public member

        #region public event
        public event System.EventHandler OnValuesChanged;
        /// <summary>
        /// Raises OnValuesChanged with this tool as the sender when at least one handler is
        /// attached. With no handlers nothing happens.
        /// </summary>
        public void NotifyValuesCHanged()
        {
            if (OnValuesChanged != null)
                OnValuesChanged(this, new EventArgs());
        }
        #endregion public event


        #region private, protected member
        /// <summary>
        /// The drawable area size, set only by Init. Clamping and the full-size defaults in the
        /// subclasses are based on it.
        /// </summary>
        protected System.Windows.Size m_maxToolSize;
        protected bool m_show = true;
        #endregion private, protected member


        #region public member methods
        public RallazoUCImage_Tool()
        {
            CAN_SUGGEST_TOOL = true;
        }

        /// <summary>
        /// The default creates a new empty element on every call, so a subclass that needs a stable
        /// element must override this.
        /// </summary>
        public virtual System.Windows.UIElement GetUIElement() { return new UIElement(); }

        public virtual bool OnMouseLeftButtonDown(object sender, System.Windows.Point pos) { return false; }
        public virtual bool OnMouseLeftButtonUp(object sender, System.Windows.Point pos) { return false; }
        public virtual bool OnMouseMove(object sender, System.Windows.Point pos) { return false; }

        public virtual bool OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) { return false; }

        public virtual void Init(System.Windows.Size p_maxSize)
        {
            m_maxToolSize = p_maxSize;
        }

        public bool IsInitialized()
        {
            // Reports initialized when either dimension is non-zero. A size of 0 by 0, the value
            // before Init, counts as not initialized.
            return m_maxToolSize.Height != 0 || m_maxToolSize.Width != 0;
        }


        public virtual void Show()
        { m_show = true; }

        public virtual void Hide()
        { m_show = false; }
        #endregion public member methods

        #region protected method
        /// <summary>
        /// Clamps to 0 through width and 0 through height inclusive, then truncates to whole units.
        /// With a 640 by 480 area, (-5, 700.6) becomes (0, 480) and (123.9, 50.2) becomes (123,
        /// 50).
        /// </summary>
        protected Point KeepInArea(Point pos)
        {
            if (pos.X < 0)
                pos.X = 0;
            else if (pos.X >= m_maxToolSize.Width)
                pos.X = m_maxToolSize.Width;

            if (pos.Y < 0)
                pos.Y = 0;
            else if (pos.Y >= m_maxToolSize.Height)
                pos.Y = m_maxToolSize.Height;
            return new Point { X = (int)pos.X, Y = (int)pos.Y };
        }
        #endregion protected member
    }

}
