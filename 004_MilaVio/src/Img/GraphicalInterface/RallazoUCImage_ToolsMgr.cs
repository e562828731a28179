/*
 * Keeps a set of image tools keyed by string id, places each tool's UI element on one shared
 * Canvas, and routes mouse events from the image view to whichever tool is marked active. Init
 * supplies the canvas and the maximum tool size. Add and Remove edit the dictionary and the canvas
 * together, and SetActiveTool picks which tool receives events. The event methods look up the
 * active id and hand that tool a point already converted to canvas coordinates. When no registered
 * tool matches the active id, each event method returns without acting.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;

namespace MilaVio.Img.GraphicalInterface
{
    class RallazoUCImage_ToolsMgr : IEnumerable<RallazoUCImage_Tool>
    {
        #region membres
        /// <summary>
        /// Placeholder until Init. Tools added before Init end up on this unseen canvas, and Init
        /// only swaps the reference without moving them, so Init should run first.
        /// </summary>
        private Canvas m_srcCanvas = new Canvas();
        private Dictionary<string, RallazoUCImage_Tool> m_dicTools = new Dictionary<string, RallazoUCImage_Tool>();
        private string m_strActiveTool = "";
        /// <summary>
        /// Stays (0,0) until Init sets it, and Add passes this value to every new tool.
        /// </summary>
        Size m_maxToolSize;
        #endregion membres

        #region IEnumerable
        public IEnumerator<RallazoUCImage_Tool> GetEnumerator()
        {
            return m_dicTools.Values.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion IEnumerable

        /// <summary>
        /// Re-initialises tools already registered so that they all use the new maximum size.
        /// </summary>
        public void Init (Canvas p_inCanvas, Size p_maxSize)
        {
            m_maxToolSize = p_maxSize;
            this.m_srcCanvas = p_inCanvas;
            foreach (RallazoUCImage_Tool tool_tmp in m_dicTools.Values)
                tool_tmp.Init(p_maxSize);
        }

        #region Dictionary manipulation

        public int Add(string p_id, RallazoUCImage_Tool p_tool)
        {
            p_tool.Init(m_maxToolSize);

            if (!this.m_dicTools.ContainsKey(p_id)) this.m_dicTools.Add(p_id, p_tool); else this.m_dicTools[p_id] = p_tool;
            // With two or more children the element goes in at index 1, just after the first
            // child: with 3 children it becomes the second of 4 and 1 is returned. With 0 or 1
            // children it is appended, so the index returned is 0 or 1.
            if (this.m_srcCanvas.Children.Count>1)
            {
                this.m_srcCanvas.Children.Insert(1, p_tool.GetUIElement());
                return 1;
            }
            else
                return this.m_srcCanvas.Children.Add(p_tool.GetUIElement());
        }

        /// <summary>
        /// On a miss the out value is a fresh RallazoUCImage_Tool, not null, so callers must check the
        /// returned flag.
        /// </summary>
        public bool Get(string p_id, out RallazoUCImage_Tool p_outTool)
        {
            if (!this.m_dicTools.ContainsKey(p_id))
            {
                p_outTool = new RallazoUCImage_Tool();
                return false;
            }

            p_outTool = this.m_dicTools[p_id];
            return true;
        }

        public bool Remove(string p_id)
        {
            // If the removed id was the active tool, m_strActiveTool still holds it, but the
            // ContainsKey checks in the event methods then make them do nothing.
            if (!this.m_dicTools.ContainsKey(p_id)) return false;
            this.m_srcCanvas.Children.Remove(this.m_dicTools[p_id].GetUIElement());
            this.m_dicTools.Remove(p_id);
            return true;
        }

        public bool SetActiveTool(string p_id)
        {
            // An unknown id leaves the previous active tool in place.
            if (!this.m_dicTools.ContainsKey(p_id)) return false;
            this.m_strActiveTool = p_id;
            return true;
        }

        public string GetActiveTool()
        {
            return this.m_strActiveTool;
        }

        public void UnsetActiveTool()
        {
            this.m_strActiveTool = "";
        }

        #endregion Dictionary manipulation
        #region event redirection

        public void scrollviewer_image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second click of a sequence has ClickCount 2 and is dropped here, since double
            // clicks have their own method.
            if (e.ClickCount > 1) return; // This is a double click

            if (!this.m_dicTools.ContainsKey(this.m_strActiveTool)) return;

            RallazoUCImage_Tool tool_tmp = this.m_dicTools[this.m_strActiveTool];
            Point pt_OnCanvas = e.GetPosition(this.m_srcCanvas);
            

            tool_tmp.OnMouseLeftButtonDown(sender, pt_OnCanvas);
        }

        public void canvas_image_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!this.m_dicTools.ContainsKey(this.m_strActiveTool)) return;
            this.m_dicTools[this.m_strActiveTool].OnMouseDoubleClick(sender, e);
        }

        public bool canvas_image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.m_dicTools.ContainsKey(this.m_strActiveTool)) return false;
            if (e == null) return false;

            RallazoUCImage_Tool tool_tmp = this.m_dicTools[this.m_strActiveTool];
            Point pt_OnCanvas = e.GetPosition(this.m_srcCanvas);

            
            return tool_tmp.OnMouseLeftButtonUp(sender, pt_OnCanvas);
            
        }

        public bool canvas_image_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.m_dicTools.ContainsKey(this.m_strActiveTool)) return false;
            RallazoUCImage_Tool tool_tmp = this.m_dicTools[this.m_strActiveTool];
            Point pt_OnCanvas = e.GetPosition(this.m_srcCanvas);
            
            return tool_tmp.OnMouseMove(sender, pt_OnCanvas);
        }

        #endregion event redirection

    }
}
