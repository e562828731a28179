/*
 * Free-text notes window whose text other code reads and writes through Text and watches through
 * OnTextChanged and OnFocusLost. Closing only hides the window unless CanCloseWindow is set, so
 * the same instance and its text survive between showings. Two buttons insert either a date-time
 * stamp or the contents of a chosen template file at the caret. Before opening its file dialog,
 * the template button makes sure a language-specific default template exists in the configured
 * template folder, copying it from the shared documents folder when needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Logique d'interaction pour Window_notepad.xaml
    /// </summary>
    public partial class Window_notepad : Window
    {
        #region public properties / events

        public event EventHandler OnTextChanged;
        public event EventHandler OnFocusLost;

        /// <summary>
        /// Before initialization the text box may not be ready, so reads return an empty string and
        /// writes are dropped.
        /// </summary>
        public string   Text 
        { 
            get 
            { 
                if ( this.IsInitialized ) 
                    return textbox_text.Text;
                return "";
            } 
            set 
            { 
                if ( this.IsInitialized ) 
                    textbox_text.Text = value; 
            } 
        }

        /// <summary>
        /// While false, a close request is cancelled and the window is hidden instead. A caller
        /// sets it to true before Close to really close the window.
        /// </summary>
        public bool     CanCloseWindow = false;

        #endregion

        #region init / load

        public Window_notepad()
        {
            InitializeComponent();
            LoadStrings();
            this.Icon = RallazoRunningContext.IconApp;
        }

        #endregion;

        #region form management

        private void LoadStrings()
        {
            button_addDateTime.Content = RallazoStrings.WinNotepad_addDateTime;
            button_applyTemplate.Content = RallazoStrings.WinNotepad_applyTemplate;
        }

        private void textbox_text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (OnTextChanged != null)
                OnTextChanged(this, new EventArgs());
        }

        private void textbox_text_LostFocus(object sender, RoutedEventArgs e)
        {
            if (OnFocusLost != null)
                OnFocusLost(this, new EventArgs());
        }

        /// <summary>
        /// When the mouse leaves the window, OnFocusLost is raised as though the text box had lost
        /// focus, with null event arguments.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            textbox_text_LostFocus(this, null);
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ( !CanCloseWindow )
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A thread culture of "fr" selects the French file names, and any other culture keeps the
        /// English ones.
        /// </summary>
        private void button_ApplyTemplate_Click(object sender, RoutedEventArgs e)
        {
            string  fileName = "Template.txt";
            string  templateName = "TemplateENG.notes.rallazo";


            if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "fr")
            {
                templateName = "TemplateFR.notes.rallazo";
                fileName = "Modèle.txt";
            }

            // templateFile is the user's copy in the configured template folder, sourceFile is the
            // shipped copy under the shared Templates folder, and oldTemplateFile is the
            // older-named file that gets copied over sourceFile.
            FileInfo    templateFile = new FileInfo(RallazoConfig.INSTANCE.TemplateFolder + fileName);
            FileInfo    sourceFile = new FileInfo(RallazoConfig.CommonDocumentFolder + "\\Templates\\" + fileName);
            // old template file , to be removed
            FileInfo oldTemplateFile = new FileInfo(RallazoConfig.CommonDocumentFolder + "\\Templates\\" + templateName);
            try
            {
                if (!templateFile.Directory.Exists)
                    templateFile.Directory.Create();
                // This runs only when the user copy is missing. The older file replaces
                // sourceFile, and sourceFile is then copied without overwriting. Failures are only
                // logged, so the dialog below still opens.
                if (!templateFile.Exists)
                {
                    // retrieve old template file
                    try
                    {
                        if (oldTemplateFile.Exists)
                        {
                            if (sourceFile.Exists)
                                sourceFile.Delete();
                            oldTemplateFile.CopyTo(sourceFile.FullName);
                        }
                    }
                    catch (Exception ex)
                    {
                        RallazoLogger.LogError(String.Format("Error while retrieving old template file \"{0}\" to \"{1}\" : {2}", oldTemplateFile, sourceFile.FullName, ex.Message));
                    }
                    if ( !sourceFile.Exists )
                        RallazoLogger.LogError(String.Format("Cannot find setup note template file \"{0}\"", sourceFile.FullName));
                    else
                        sourceFile.CopyTo(templateFile.FullName, false);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format("Failed to create template file \"{0}\": {1}", templateFile.FullName, ex.Message));
            }
            FileInfo    file;
            // The dialog opens in the template folder. The chosen file is opened with
            // FileShare.ReadWrite, so a file held open elsewhere can still be read.
            if ( RallazoFileDlg.ShowDialog(true,RallazoFileDlg.Filter_TXTAll,false, templateFile.Directory.FullName + "\\", out file))
            {
                try
                {
                    using ( FileStream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ))
                    {
                        StreamReader    reader = new StreamReader(fileStream);
                        // The loaded text is spliced in at the caret. For example, with Text
                        // "abcd", caret 2 and file content "XY", the result is "abXYcd".
                        string          textBefore = Text.Substring(0,textbox_text.CaretIndex);
                        string          loadedText = reader.ReadToEnd();
                        string          textAfter = Text.Substring(textbox_text.CaretIndex);
                        Text = textBefore + loadedText + textAfter;
                        reader.Close();
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(RallazoStrings.WinNotepad_applyTemplateErrorOpeningFile + " \"" + file.FullName + "\" " + ex.Message, LogLevel.Basic, true);
                }
            }

        }

        private void button_TimeStamp_Click(object sender, RoutedEventArgs e)
        {
            // The stamp is the current culture's short date, a dash, the short time and a space.
            // The caret is then placed just after the inserted text so typing continues there.
            int     pos = textbox_text.CaretIndex;
            string  time = DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString() + " ";
            textbox_text.Text = textbox_text.Text.Insert(pos, time);
            textbox_text.Focus();
            textbox_text.CaretIndex = pos + time.Length;
        }

        #endregion

        /// <summary>
        /// select all when triple click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_text_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3) {
                textbox_text.SelectAll();
            }
        }
    }
}
