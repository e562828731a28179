/*
 * Builds and applies a rename plan for FITS files in the current session folder tree. Each change
 * of root or rule calls Preview, which asks FilesRename.Plan for a list of file and new-name pairs
 * and shows it. Rename then works from that stored list rather than from the folder, so the list
 * must have been previewed first. Plan numbers files separately in each folder, keeps names that
 * already fit the rule, and never gives a file a name that another file of its folder already
 * holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Tools > Files: finds, in the session folder and below, the FITS files whose name starts with
    /// the typed root, and renames them root_001.fit, root_002.fit... (Audela) or root_0001.fit...
    /// (Isis), skipping numbers already taken; a file already so named keeps its name. After a
    /// rename the list is emptied.
    /// </summary>
    public class Window_FilesRename : Window
    {
        private readonly TextBox m_root = new TextBox { MinWidth = 200, Margin = new Thickness(2) };
        private readonly RadioButton m_audela = new RadioButton { IsChecked = true, Margin = new Thickness(2) };
        private readonly RadioButton m_isis = new RadioButton { Margin = new Thickness(2) };
        private readonly ListView m_list = new ListView { MinHeight = 200, Margin = new Thickness(2) };
        private readonly Button m_rename = new Button { Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
        private readonly Button m_clear = new Button { Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };

        /// <summary>
        /// The pairs last shown in the list, each file with the name it is to get; Rename acts only
        /// on these and does not read the folder again.
        /// </summary>
        private List<KeyValuePair<FileInfo, string>> m_plan = new List<KeyValuePair<FileInfo, string>>();

        public Window_FilesRename()
        {
            Title = RallazoStrings.Tools_WinRenameFiles_Title;
            Icon = RallazoRunningContext.IconApp;
            Width = 600;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            m_audela.Content = RallazoStrings.Tools_WinRenameFiles_radiobutton_typeAudela;
            m_isis.Content = RallazoStrings.Tools_WinRenameFiles_radiobutton_typeIsis;
            m_rename.Content = RallazoStrings.Tools_WinRenameFiles_button_rename;
            m_clear.Content = RallazoStrings.Tools_WinRenameFiles_button_clear;

            GridView view = new GridView();
            view.Columns.Add(new GridViewColumn { Header = RallazoStrings.Tools_WinRenameFiles_column_SourceFiles, DisplayMemberBinding = new System.Windows.Data.Binding("Key.FullName"), Width = 330 });
            view.Columns.Add(new GridViewColumn { Header = RallazoStrings.Tools_WinRenameFiles_column_NewNames, DisplayMemberBinding = new System.Windows.Data.Binding("Value"), Width = 230 });
            m_list.View = view;

            StackPanel main = new StackPanel { Margin = new Thickness(5) };
            foreach (string text in new[] { RallazoStrings.Tools_WinRenameFiles_Description1, RallazoStrings.Tools_WinRenameFiles_Description2,
                                            RallazoStrings.Tools_WinRenameFiles_Description3, RallazoStrings.Tools_WinRenameFiles_Description4 })
                main.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) });

            StackPanel root = new StackPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(new Label { Content = RallazoStrings.Tools_WinRenameFiles_LabelRootName });
            root.Children.Add(m_root);
            main.Children.Add(root);
            main.Children.Add(new Label { Content = RallazoStrings.Tools_WinRenameFiles_LabelRenameType });
            main.Children.Add(m_audela);
            main.Children.Add(m_isis);
            main.Children.Add(m_list);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(m_clear);
            buttons.Children.Add(m_rename);
            main.Children.Add(buttons);
            Content = main;

            // Each edit of the root and each choice of rule rebuilds the plan at once; Clear
            // empties the root, which makes Plan return an empty list.
            m_root.TextChanged += (s, e) => Preview();
            m_audela.Checked += (s, e) => Preview();
            m_isis.Checked += (s, e) => Preview();
            m_clear.Click += (s, e) => { m_root.Text = ""; Preview(); };
            m_rename.Click += (s, e) => Rename();
        }

        private void Preview()
        {
            try
            {
                // Isis names take four digits and Audela names three; the root is trimmed, so
                // surrounding spaces neither change the search nor appear in the new names.
                m_plan = FilesRename.Plan(RallazoRunningContext.Instance.Session.Folder, m_root.Text.Trim(), m_isis.IsChecked == true ? 4 : 3);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(RallazoStrings.Tools_WinRenameFiles_preview_error + " " + ex.Message, LogLevel.Basic, false);
                m_plan = new List<KeyValuePair<FileInfo, string>>();
            }
            m_list.ItemsSource = m_plan;
        }

        private void Rename()
        {
            try
            {
                // two passes, so that a new name may be the old name of another file of the list
                List<KeyValuePair<string, string>> moves = new List<KeyValuePair<string, string>>();
                // Pairs whose new name equals the current one, ignoring case, are skipped; every
                // other file first moves to its name with .renaming added, which frees its old
                // name.
                foreach (var item in m_plan.Where(p => !string.Equals(p.Key.Name, p.Value, StringComparison.OrdinalIgnoreCase)))
                {
                    string temp = item.Key.FullName + ".renaming";
                    File.Move(item.Key.FullName, temp);
                    moves.Add(new KeyValuePair<string, string>(temp, Path.Combine(item.Key.DirectoryName, item.Value)));
                }
                // Only after every file has left its old name do the temporary files take their
                // final names, each in the folder it came from.
                foreach (var move in moves)
                    File.Move(move.Key, move.Value);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(RallazoStrings.Tools_WinRenameFiles_button_error + " " + ex.Message, LogLevel.Basic, true);
            }
            // The list is emptied whether or not every move succeeded, so a second click cannot
            // replay the old plan on files that have already moved.
            m_plan = new List<KeyValuePair<FileInfo, string>>();
            m_list.ItemsSource = m_plan;
        }
    }

    /// <summary>
    /// Tools > Files' plan, out of the window so that it loads without WPF.
    /// </summary>
    public static class FilesRename
    {
        /// <summary>
        /// The new names for the files of the session folder whose name starts with p_root.
        /// </summary>
        public static List<KeyValuePair<FileInfo, string>> Plan(DirectoryInfo p_folder, string p_root, int p_digits)
        {
            List<KeyValuePair<FileInfo, string>> plan = new List<KeyValuePair<FileInfo, string>>();
            // A blank root, a null session folder or a folder that does not exist gives an empty
            // plan rather than an error.
            if (string.IsNullOrWhiteSpace(p_root) || p_folder == null || !p_folder.Exists)
                return plan;

            // The search covers subfolders and any extension starting with .fit, such as .fit or
            // .fits; files are sorted by full path ignoring case and then grouped by folder, so
            // each folder is numbered on its own from 1 in that order.
            foreach (var group in p_folder.EnumerateFiles(p_root + "*.fit*", SearchOption.AllDirectories)
                                           .OrderBy(f => f.FullName, StringComparer.OrdinalIgnoreCase)
                                           .GroupBy(f => f.DirectoryName))
            {
                // Every current name in the folder counts as taken, including the names of files
                // that keep theirs, so no new name can land on another existing file.
                HashSet<string> taken = new HashSet<string>(group.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
                int number = 1;
                foreach (FileInfo file in group)
                {
                    // a file already named root_NNN (with the rule's digits) keeps its name
                    if (Regex.IsMatch(Path.GetFileNameWithoutExtension(file.Name), "^" + Regex.Escape(p_root) + "_[0-9]{" + p_digits + "}$", RegexOptions.IgnoreCase))
                    {
                        plan.Add(new KeyValuePair<FileInfo, string>(file, file.Name));
                        continue;
                    }
                    string name;
                    do
                    {
                        // The format pads to at least p_digits, so 7 with three digits gives _007
                        // and 1000 gives _1000. Example with root m42 and three digits for
                        // m42a.fit, m42b.fit and m42_001.fit: ignoring case, a and b sort before
                        // the underscore; m42a.fit tries m42_001.fit, finds it taken and gets
                        // m42_002.fit; m42b.fit gets m42_003.fit; m42_001.fit keeps its name.
                        name = p_root + "_" + number.ToString(new string('0', p_digits)) + file.Extension;
                        number++;
                    }
                    while (taken.Contains(name) && !string.Equals(name, file.Name, StringComparison.OrdinalIgnoreCase));
                    // Recording the chosen name keeps a later file of the same folder from getting
                    // it; the counter is not reset when a file keeps its name.
                    taken.Add(name);
                    plan.Add(new KeyValuePair<FileInfo, string>(file, name));
                }
            }
            return plan;
        }
    }
}
