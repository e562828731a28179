using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// A text box for a file name: characters a file name cannot hold are removed as they are
    /// typed, and TextChanged is raised with the cleaned text.
    /// </summary>
    public class UserControl_selectValidFileName : UserControl
    {
        private readonly TextBox m_textbox = new TextBox();
        private bool m_cleaning = false;

        public event EventHandler TextChanged;

        public UserControl_selectValidFileName()
        {
            Content = m_textbox;
            m_textbox.TextChanged += OnTextChanged;
        }

        public string Text
        {
            get { return m_textbox.Text; }
            set { m_textbox.Text = value; }
        }

        public new bool Focus()
        {
            return m_textbox.Focus();
        }

        /// <summary>
        /// The text without the characters that are not valid in a file name.
        /// </summary>
        public static string ValidFileName(string text)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((text ?? "").Where(c => !invalid.Contains(c)).ToArray());
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_cleaning)
                return;

            string valid = ValidFileName(m_textbox.Text);
            if (valid != m_textbox.Text)
            {
                int caret = Math.Max(0, m_textbox.CaretIndex - (m_textbox.Text.Length - valid.Length));
                m_cleaning = true;
                m_textbox.Text = valid;
                m_textbox.CaretIndex = Math.Min(caret, valid.Length);
                m_cleaning = false;
            }
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
