/*
 * Main search-box window. On Enter, the typed text is routed by modifier keys, prefix, suffix and
 * shape to an external program or browser, the help window, closing the app, or a Translation
 * window, while F-keys send it to fixed search sites. Launches go through StartProcess, which
 * opens http targets via OpenWebSite, turns a failed command into a web search, and records the
 * de-prefixed text in the ComboBox's drop-down history. OpenTranslation also records history.
 * Other code can drive a lookup by setting SearchText.Text. The constructor positions the window
 * and starts the periodic memory trim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace MiniDict
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Search prefixes are concatenated with escaped text, or with raw text for the two
        /// translate prefixes. StartProcess strips these exact strings when writing history, so
        /// changing one here also changes what history keeps.
        /// </summary>
        const string searchByVelvetra = "http://dictvendor.example/search.aspx?q=";
        const string searchByGoogle = "http://www.google.com.hk/search?q=";
        const string searchByBaidu = "http://www.baidu.com/s?wd=";
        const string searchByBing = "http://www.bing.com/search?setmkt=zh-CN&q=";
        const string searchByWikipedia = "http://zh.wikipedia.org/wiki/";
        const string googleTranslateToEn = "http://translate.google.cn/?hl=zh-CN&tab=wT#zh-CN|en|";
        const string googleTranslateToZh = "http://translate.google.cn/?hl=zh-CN&tab=wT#en|zh-CN|";

        /// <summary>
        /// Setting SearchText.Text from any code fills the box and opens a translation through
        /// SearchText_Changed, which the constructor subscribes.
        /// </summary>
        public StringChangedEvent SearchText = new StringChangedEvent();

        #region Constructs
        public MainWindow()
        {          
            InitializeComponent();
            SetIcon();
            // Places the left edge 100 units left of the primary screen's horizontal middle. For
            // example, a screen 1920 units wide gives Left = 860.
            Left = SystemParameters.FullPrimaryScreenWidth/2 - 100;
            Top = 12;
            // The preview event fires before the editable ComboBox handles the key, which lets
            // Ctrl+V take over its paste.
            txtSearch.PreviewKeyDown += new KeyEventHandler(txtSearch_PreviewKeyDown);
            SearchText.Changed += new StringEventHandler(SearchText_Changed);
            // Starts the background thread that trims the working set every ten minutes.
            Common.LoopReleaseMemory();
        }

        void SearchText_Changed(object sender, StringChangedEventArgs e)
        {
            // Setting the box text runs no lookup by itself. OpenTranslation does that and also
            // adds the text to history.
            txtSearch.Text = e.Text;
            OpenTranslation(e.Text);
        }

        void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Delete == e.Key)
            {
                // Reads the ComboBox's non-public HighlightedItem property by reflection, so
                // Delete removes the highlighted drop-down entry from history. e.Handled stays
                // false, so Delete still edits the text as usual.
                var props = txtSearch.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                foreach (var item in props)
                {
                    if (item.Name == "HighlightedItem")
                    {
                        txtSearch.Items.Remove(item.GetValue(txtSearch, null));
                    }
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)
            {
                // Inserts the clipboard text into the box with line breaks turned into spaces and
                // marks the key handled, so the clipboard itself is left as it is. Without text,
                // the ComboBox's own paste runs.
                if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    // PART_EditableTextBox is the text box inside the editable ComboBox template.
                    // Assigning SelectedText inserts at the caret or replaces the current
                    // selection.
                    TextBox box = (TextBox)txtSearch.Template.FindName("PART_EditableTextBox", txtSearch);
                    box.SelectedText = Clipboard.GetText(TextDataFormat.Text).Replace(Environment.NewLine, " ");
                    // Collapses the selection to its end, so the caret sits after the pasted text.
                    box.CaretIndex = box.SelectionStart + box.SelectionLength;
                    e.Handled = true;
                }
                return;
            }
        }
        #endregion
        #region Method

        private void SetIcon()
        {
            // Re-encodes the embedded icon as PNG in a MemoryStream, then lets
            // ImageSourceConverter build the ImageSource shown in imageIcon from that stream.
            Bitmap bitmap = MiniDict.Properties.Resources.VELVETRA.ToBitmap(); 
            MemoryStream memoryStream = new MemoryStream(); 
            bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png); 
            bitmap.Dispose();
            System.Windows.Media.ImageSourceConverter imgSourceConvert = new System.Windows.Media.ImageSourceConverter(); 
            imageIcon.Source = (System.Windows.Media.ImageSource)imgSourceConvert.ConvertFrom(memoryStream);
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // The branches are tried in order and the first match wins. A lone "?" opens help
            // before the question-mark search rule can take it, "google.com?" becomes a search
            // rather than an address, and "q" closes only because it matches no earlier rule.
            if (e.Key == Key.Return)
            {
                string searchStr = txtSearch.Text.Trim();
                if (!string.IsNullOrEmpty(searchStr))
                {
                    // Ctrl+Enter runs the text itself as a command or path. If Process.Start
                    // fails, StartProcess searches the text on the web instead.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
                    {
                        StartProcess(searchStr);
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
                    {
                        StartProcess(searchByGoogle + Uri.EscapeDataString(searchStr));
                    }
                    else if (searchStr.StartsWith(">") || searchStr.StartsWith("》"))
                    {
                        // A leading '>' or full-width '》' runs the rest as typed, so ">notepad"
                        // starts notepad.
                        StartProcess(searchStr.Substring(1));
                    }
                    else if (searchStr == "?" || searchStr == "？")
                    {
                        ShowHelp();
                    }
                    else if (searchStr.StartsWith("?") || searchStr.StartsWith("？") || searchStr.EndsWith("?") || searchStr.EndsWith("？"))
                    {
                        // A question mark at either end, half- or full-width, marks a web query.
                        // Every such mark in the text is removed, so "what is x?" searches "what
                        // is x".
                        StartProcess(searchByGoogle + Uri.EscapeDataString(searchStr.Replace("?", "").Replace("？", "")));
                    }
                    else if (IsUri(searchStr))
                    {
                        if (!searchStr.StartsWith("http"))
                        {
                            searchStr = "http://" + searchStr;
                        }
                        StartProcess(searchStr);
                    }
                    else if(searchStr.Equals("q",StringComparison.InvariantCultureIgnoreCase))
                    {
                        Close();
                    }
                    else if (searchStr.Length > 3 && IsChinese(searchStr))
                    {
                        StartProcess(googleTranslateToEn + searchStr);
                    }
                    else
                    {
                        // Counts runs of non-whitespace. "a b c" has three and goes to translation
                        // into Chinese, while "hello world" has two and opens the dictionary
                        // window.
                        MatchCollection m = Regex.Matches(searchStr, @"[^\s]+");
                        if (m.Count > 2)
                        {
                            StartProcess(googleTranslateToZh + searchStr);
                        }
                        else
                        {
                            OpenTranslation(searchStr);
                        }
                    }
                }
            }
            else if (e.Key == Key.F1)   //指南
            {
                ShowHelp();
            }
            else if (e.Key == Key.F2)   //迷你软件
            {
                StartProcess("http://dictvendor.example");
            }
            else if (e.Key == Key.F3)   //迷你搜索
            {
                // The F-key searches use the trimmed box text even when it is empty, unlike Enter,
                // which ignores blank text.
                StartProcess(searchByVelvetra + Uri.EscapeDataString(txtSearch.Text.Trim()));
            }
            else if (e.Key == Key.F5)   //谷歌搜索
            {
                StartProcess(searchByGoogle + Uri.EscapeDataString(txtSearch.Text.Trim()));
            }
            else if (e.Key == Key.F6)   //百度搜索
            {
                StartProcess(searchByBaidu + Uri.EscapeDataString(txtSearch.Text.Trim()));
            }
            else if (e.Key == Key.F7)   //必应搜索
            {
                StartProcess(searchByBing + Uri.EscapeDataString(txtSearch.Text.Trim()));
            }
            else if (e.Key == Key.F8)   //Wikipedia
            {
                StartProcess(searchByWikipedia + Uri.EscapeDataString(txtSearch.Text.Trim()));
            }
            else if (e.Key == Key.Escape)   //清除查询框
            {
                txtSearch.Text = "";
            }
        }

        private void OpenTranslation(string search)
        {
            try
            {
                // Each call opens a new Translation window owned by this one. History is added
                // only if construction and Show succeed. Any exception becomes an error box
                // instead of propagating.
                Translation win = new Translation(search);
                win.Owner = this;
                win.Show();
                AddHistory(search);
            }
            catch (Exception ex)
            {
                MessageBox.Show("抱歉，出现了未知错误：" + Environment.NewLine + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 帮助
        /// </summary>
        private void ShowHelp()
        {
            Help win = new Help();
            win.Show();
        }

        private void AddHistory(string text)
        {
            // Newest entries go first. An existing entry is neither duplicated nor moved to the
            // top.
            if (!this.txtSearch.Items.Contains(text))
            {
                this.txtSearch.Items.Insert(0, text);
                // After an insert the list holds at most 51 items, so removing index 50 caps
                // history at 50 and drops the oldest.
                if (this.txtSearch.Items.Count > 50)
                {
                    this.txtSearch.Items.RemoveAt(50);
                }
            }
        }

        private bool IsUri(string search)
        {
            string[] domain = new string[] { ".com", ".net", ".org", ".cn", ".biz", ".info", ".name", ".asia", ".mobi", ".travel", ".tv", ".jobs", ".tel", ".hk",
                ".tw", ".kr", ".jp", ".cc", ".tm", ".in", ".vn", ".sg", ".my", ".ph", ".pk", ".la", ".th", ".mn", ".cd", ".eu", ".us", ".sh", ".lc", ".hn", ".me", ".uk", ".ws", ".ac",".io", ".it", ".de", ".li", ".au", ".nz", ".vc", ".ag", ".bz", ".sc", ".mx", ".cm", ".co", ".co", ".so" };

            bool isUri = false;
            
            foreach (var item in domain)
            {
                // Case-insensitive substring test, so a suffix anywhere counts, not only at the
                // end. For example, "x.io/page" matches through ".io".
                if (search.IndexOf(item, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    isUri = true; break;
                }
            }
           
            return isUri;
        }

        public bool IsChinese(string search)
        {
            char[] c = search.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Returns true as soon as one character lies between 一 and 龥 (U+4E00 to U+9FA5),
                // so mixed text like "abc中" counts as Chinese.
                Regex reg = new Regex("^[一-龥]$");
                if (reg.IsMatch(c[i].ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region ControlEvent
        private void StartProcess(string cmd)
        {
            try
            {
                // Any target starting with "http", in any case, goes to OpenWebSite. Anything else
                // goes to Process.Start, and if that throws, the text is searched on the web.
                // History is written whichever path ran.
                if (cmd.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                {
                    OpenWebSite(cmd);
                }
                else
                {
                    Process.Start(cmd);
                }
            }
            catch
            {
                // For example, a mistyped program name becomes a web search for that name.
                OpenWebSite(searchByGoogle + Uri.EscapeDataString(cmd));
            }

            // Strips the known prefixes and the search text's escaping so history keeps the typed
            // text, e.g. a Google search for "c++" is stored as "c++".
            cmd = cmd.Replace(searchByVelvetra, "");
            cmd = cmd.Replace(searchByGoogle, "");
            cmd = cmd.Replace(searchByBaidu, "");
            cmd = cmd.Replace(searchByBing, "");
            cmd = cmd.Replace(searchByWikipedia, "");
            cmd = cmd.Replace(googleTranslateToEn, "");
            cmd = cmd.Replace(googleTranslateToZh, "");
            cmd = cmd.Replace("http://", "");
            AddHistory(Uri.UnescapeDataString(cmd));
        }

        public void OpenWebSite(string url)
        {
            try
            {
                List<string> cmdList = new List<string>();
                cmdList.Add("chrome");
                cmdList.Add("firefox");
                cmdList.Add("opera");
                cmdList.Add("safari");
                cmdList.Add("360se");
                cmdList.Add("maxthon");
                cmdList.Add("sogouexplorer");
                cmdList.Add("netscape");
                cmdList.Add("the world");
                cmdList.Add("iexplore");

                cmdList.Add("chrome.exe");
                cmdList.Add("firefox.exe");
                cmdList.Add("opera.exe");
                cmdList.Add("safari.exe");
                cmdList.Add("360se.exe");
                cmdList.Add("maxthon.exe");
                cmdList.Add("sogouexplorer.exe");
                cmdList.Add("netscape.exe");
                cmdList.Add("the world.exe");
                cmdList.Add("iexplore.exe");

                // Reuses the first running process whose lower-cased name is in the list, passing
                // the URL quoted as one argument. Otherwise the system's default handler opens it.
                Process[] pList = Process.GetProcesses();
                foreach (Process p in pList)
                {
                    if (cmdList.Contains(p.ProcessName.ToLower()))
                    {
                        // Quoting keeps a URL with spaces as one argument. Embedded double quotes
                        // are percent-encoded so they cannot end the quoted argument early.
                        Process.Start(p.ProcessName, "\"" + url.Replace("\"", "%22") + "\"");
                        return;
                    }
                }
                Process.Start(url);
            }
            catch
            {
                try
                {
                    // If anything above throws, a last attempt starts iexplore.exe by name, and a
                    // failure there is ignored.
                    Process.Start("iexplore.exe", "\"" + url.Replace("\"", "%22") + "\"");
                }
                catch
                { }
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which the ChangedButton check ensures.
            // This lets the window be dragged from any point.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
        #endregion
    }
}
