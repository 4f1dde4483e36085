/*
 * Dictionary pop-up for the looked-up text. The constructor starts two browser navigations to XML
 * dictionary endpoints. Each LoadCompleted handler reads the page body as text, cleans it with
 * FormatXml, parses it, and appends coloured runs and links to txtDetails. Both handlers append to
 * the same text block, so the source that finishes first is shown first. Through ControlPanel, the
 * loadIndex counter adds a divider after the first completion and the closing links after the
 * second. Escape or a double-click trims memory and closes the window.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Security;

namespace MiniDict
{
    /// <summary>
    /// Interaction logic for Translation.xaml
    /// </summary>
    public partial class Translation : Window
    {
        /// <summary>
        /// Counts completed loads, 0 before any and 1 after the first. ControlPanel reads it so the
        /// second completion adds the closing links instead of another divider.
        /// </summary>
        private int loadIndex;

        #region Constructs
        public Translation(string key)
        {
            InitializeComponent();
            // Keeps the pop-up above other windows.
            this.Topmost = true;

            webDict.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(webDict_LoadCompleted);
            webIciba.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(webIciba_LoadCompleted);
            SetIcon();
            // Placeholder that both handlers test. Only the first handler to finish still finds it
            // and clears it, because by then the text block holds that handler's output.
            txtDetails.Text = "正在加载...";
            // The key goes into this query unescaped. The second source gets it escaped by
            // UrlEncode.
            webDict.Navigate("http://dict.cn/ws.php?q=" + key);
            webIciba.Navigate("http://dict-co.iciba.com/api/dictionary.php?w=" + UrlEncode(key));
        }

        public string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            // Escapes every byte of the GB2312 encoding, ASCII included, as '%' plus lower-case
            // hex, so "ab" becomes "%61%62".
            byte[] byStr = System.Text.Encoding.GetEncoding("gb2312").GetBytes(str);
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + Convert.ToString(byStr[i], 16));
            }

            return (sb.ToString());
        }
        #endregion

        #region Events     
        private void webIciba_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (txtDetails.Text == "正在加载...")
            {
                txtDetails.Text = "";
            }

            // The browser DOM is read through the MSHTML interop type. If Document is not that
            // type, nothing is parsed, but ControlPanel still runs so the counter advances.
            var html = webIciba.Document as mshtml.HTMLDocument;
				
            if (html != null)
            {  
                string xml = html.body.outerText;
                xml = FormatXml(xml); 
                TranslationByIciba(xml);
            }

            ControlPanel();
        }

        private void webDict_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (txtDetails.Text == "正在加载...")
            {
                txtDetails.Text = "";
            }
            
            var html = webDict.Document as mshtml.HTMLDocument;
				
            if (html != null)
            {  
                string xml = html.body.outerText;
                xml = FormatXml(xml);
                TranslationByDict(xml);
            }

            ControlPanel();
        }

        private void ControlPanel()
        {
            // The first call (loadIndex 0) appends a divider and sets loadIndex to 1. Every later
            // call appends the closing links, since loadIndex stays 1.
            if (loadIndex == 1)
            {
                AddClose();
            }
            else
            {
                AddTextTranslation(Environment.NewLine + "────────────────────" + Environment.NewLine);
                loadIndex++;
            }
        }

        private void AddClose()
        {
            AddTextTranslation(Environment.NewLine);
            // Both links use the same target address.
            AddHyperlinkTranslation("[关闭]", "http://www.dictvendor.example");
            AddTextTranslation("      ");
            AddHyperlinkTranslation("[检查更新]", "http://www.dictvendor.example");
        }

        private void TranslationByDict(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps LoadXml from fetching any external DTD or entity.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(xml);
                System.Windows.Media.Color color = System.Windows.Media.Colors.Navy;
                AddTextTranslation(System.Windows.Media.Colors.DarkRed, "[Dict.cn]", true);

                XmlNode node = doc.SelectSingleNode("//dict/key");
                if (node != null)
                {
                    // Title is filled only while empty, so whichever source finds a key first
                    // names the window.
                    if (Title.Length == 0)
                    {
                        Title = node.InnerText;
                    }
                    
                    AddTextTranslation(Environment.NewLine);
                    AddTextTranslation(color, node.InnerText, true);
                }

                node = doc.SelectSingleNode("//dict/pron");
                if (node != null)
                {
                    AddTextTranslation(color, " [" + node.InnerText + "] ", true);
                }

                node = doc.SelectSingleNode("//dict/audio");
                if (node != null)
                {
                    AddHyperlinkTranslation("[发音]", node.InnerText);
                }

                node = doc.SelectSingleNode("//dict/lang");
                if (node != null)
                {
                    AddTextTranslation(Environment.NewLine);
                    AddTextTranslation(color, node.InnerText);
                }

                node = doc.SelectSingleNode("//dict/def");
                if (node != null)
                {
                    // Appended on every successful parse, whichever source set the base title. Key
                    // "tab" with def "n. label" gives "tab-n. label", and with no key yet the
                    // title starts with "-".
                    Title = Title + "-" + node.InnerText;

                    string txt = node.InnerText;
                    if (txt.IndexOf(",") != -1)
                    {
                        // Worked example: "n. tab, label v. mark" becomes "n. tab,label v. mark"
                        // and splits into ["n", "tab,label", "v", "mark"]. Even pieces print as
                        // "n." or "v." on a new line, and odd pieces split on ',' into links
                        // "tab", "label" and "mark". The pairing relies on pieces alternating
                        // between a label and a comma-joined meaning list.
                        string[] arrdef = txt.Replace(", ", ",").Split(new char[] { '.', ' '}, StringSplitOptions.RemoveEmptyEntries);
                        for (int k = 0; k < arrdef.Length; k++)
                        {

                            if (k % 2 == 0)
                            {
                                AddTextTranslation(Environment.NewLine);
                                if (arrdef[k].StartsWith("["))
                                {
                                    AddTextTranslation(color, arrdef[k] + "].");
                                }
                                else
                                {
                                    AddTextTranslation(color, arrdef[k] + ".");
                                }
                            }
                            else
                            {
                                // A leading ']' on a meaning piece is dropped, matching the "]."
                                // that the '[' case closes with on the label before it.
                                if (arrdef[k].StartsWith("]"))
                                {
                                    arrdef[k] = arrdef[k].Substring(1);
                                }

                                var arr = arrdef[k].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                for (int j = 0; j < arr.Length; j++)
                                {
                                    AddHyperlinkTranslation(arr[j].Trim(), "open://window");
                                    if (j != arr.Length - 1)
                                        AddTextTranslation(", ");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without commas, the definition splits on spaces and line breaks. Each
                        // piece becomes a link followed by a space.
                        var arrdef = txt.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in arrdef)
                        {
                            AddHyperlinkTranslation(item.Trim(), "open://window");
                            AddTextTranslation(" ");
                        }
                    }
                }

                // SelectNodes returns an empty list, not null, when nothing matches, so missing
                // related entries just add nothing.
                XmlNodeList xnl = doc.SelectNodes("//dict/rel");
                if (xnl != null)
                {
                    foreach (XmlNode item in xnl)
                    {
                        AddTextTranslation(Environment.NewLine);
                        AddHyperlinkTranslation(item.InnerText, "open://window");
                    }
                }

                xnl = doc.SelectNodes("//dict/sent");
                // The divider appears only when at least one example sentence exists. Each
                // sentence shows its original in bold with the translation on the next line.
                if (xnl != null && xnl.Count > 0)
                {
                    AddTextTranslation(color, Environment.NewLine + "──────────────");

                    foreach (XmlNode item in xnl)
                    {
                        node = item.SelectSingleNode("orig");
                        if (node != null)
                        {
                            AddTextTranslation(Environment.NewLine);
                            AddTextTranslation(color, node.InnerText, true);
                        }

                        node = item.SelectSingleNode("trans");
                        if (node != null)
                        {
                            AddTextTranslation(Environment.NewLine);
                            AddTextTranslation(color, node.InnerText);
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
                // A reply that fails to parse adds nothing, not even the header. Any other error
                // partway through keeps the partial output and appends this red notice.
                AddTextTranslation(System.Windows.Media.Colors.Red, Environment.NewLine + "抱歉，系统出现未知错误！");
            }
        }

        private void TranslationByIciba(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xml);
                System.Windows.Media.Color color = System.Windows.Media.Colors.DarkBlue;
                AddTextTranslation(System.Windows.Media.Colors.Maroon, "[Iciba.com]", true);

                XmlNode node;
                // Two layouts. If synonym elements exist, the first key and one link per synonym
                // are listed. Otherwise every key element is rendered together with the siblings
                // that follow it.
                XmlNodeList xnl = doc.SelectNodes("//dict/acceptation/synonym");
                if (xnl != null && xnl.Count > 0)
                {
                    node = doc.SelectSingleNode("//dict/key");
                    if (node != null)
                    {
                        AddTextTranslation(Environment.NewLine);
                        AddTextTranslation(color, node.InnerText, true);
                    }

                    foreach (XmlNode item in xnl)
                    {
                        AddTextTranslation(Environment.NewLine);
                        AddHyperlinkTranslation(item.InnerText, "open://window");
                    }
                }
                else
                {
                    xnl = doc.SelectNodes("//dict/key");
                    if (xnl != null && xnl.Count > 0)
                    {
                        foreach (XmlNode item in xnl)
                        {
                            if (Title.Length == 0)
                            {
                                Title = item.InnerText;
                            }

                            AddTextTranslation(Environment.NewLine);
                            AddTextTranslation(color, item.InnerText, true);

                            // Each key renders its own run of following siblings. The walk stops
                            // at the first element whose name AddAcceptation does not handle, and
                            // that includes the next key.
                            AddAcceptation(color, item);
                        }
                    }
                }
                
                xnl = doc.SelectNodes("//dict/sent");
                if (xnl != null && xnl.Count > 0)
                {
                    AddTextTranslation(color, Environment.NewLine + "──────────────");
                
                    foreach (XmlNode item in xnl)
                    {
                        node = item.SelectSingleNode("orig");
                        if (node != null)
                        {
                            AddTextTranslation(Environment.NewLine);
                            AddTextTranslation(color, node.InnerText, true);
                        }

                        node = item.SelectSingleNode("pron");
                        if (node != null)
                        {
                            // Sentence pronunciations become links. An empty or relative address
                            // makes new Uri throw, which lands in the general catch below.
                            AddHyperlinkTranslation("[发音]", node.InnerText);
                        }

                        node = item.SelectSingleNode("trans");
                        if (node != null)
                        {
                            AddTextTranslation(Environment.NewLine);
                            AddTextTranslation(color, node.InnerText);
                        }   
                    }
                }
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
                AddTextTranslation(System.Windows.Media.Colors.Red, Environment.NewLine + "抱歉，系统出现未知错误！");
            }
        }

        /// <summary>
        /// Recursively renders the siblings after node until the end or an unrecognised element
        /// name. Recursion depth grows by one per sibling.
        /// </summary>
        private void AddAcceptation(System.Windows.Media.Color color, XmlNode node)
        {
            if (node.NextSibling == null)
            {
                return;
            }
            else
            {
                // The element just rendered, or the starting key, decides below whether FE or
                // acceptation starts a new line.
                string previousName = node.LocalName;

                node = node.NextSibling;

                string siblingName = node.LocalName;

                if (siblingName == "ps")
                {
                    AddTextTranslation(color, " [" + node.InnerText + "] ", true);
                    AddAcceptation(color, node);
                }
                else if (siblingName == "pron")
                {
                    AddHyperlinkTranslation("[发音]", node.InnerText);
                    AddAcceptation(color, node);
                }
                else if (siblingName == "FE")
                {
                    // An FE right after the key starts a new line. After ps or pron it stays on
                    // the same line.
                    if (previousName == "key")
                    {
                        AddTextTranslation(Environment.NewLine);
                    }
                    AddTextTranslation(color, node.InnerText.Trim());
                    AddAcceptation(color, node);
                }
                else if (siblingName == "pos")
                {
                    AddTextTranslation(Environment.NewLine);
                    AddTextTranslation(color, node.InnerText);
                    AddAcceptation(color, node);
                }
                else if (siblingName == "acceptation")
                {
                    // For key, ps, pos, acceptation, the output is the bold key and " [ps] ", then
                    // pos on a new line, then the meanings on another new line because the
                    // previous element was pos. After FE, the meanings continue on FE's line.
                    if (previousName != "FE")
                    {
                        AddTextTranslation(Environment.NewLine);
                    }
                    // Splits only on a comma followed by a space, so a bare comma stays inside one
                    // link.
                    var acceptation = node.InnerText.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < acceptation.Length; j++)
                    {
                        AddHyperlinkTranslation(acceptation[j], "open://window");
                        if (j != acceptation.Length - 1)
                            AddTextTranslation(", ");
                    }
                    AddAcceptation(color, node);
                }
            }
        }
        #endregion

        #region Methods
        private string FormatXml(string xml)
        {
            StringBuilder sb = new StringBuilder(xml);
            // Order matters. The "\r\n-" pair must be replaced before plain "\r\n", or the dash
            // would be left after the break.
            sb.Replace("\r\n-", Environment.NewLine);
            sb.Replace("\r\n", Environment.NewLine);
            // Dropping every '&' turns entity text like "&amp;" into "amp;", so a bare '&' cannot
            // stop LoadXml.
            sb.Replace("&", "");
            // These five labels in angle brackets would parse as unclosed elements and make
            // LoadXml throw. Full-width brackets keep them as text.
            sb.Replace("<贬>", "〈贬〉");
            sb.Replace("<口>", "〈口〉");
            sb.Replace("<俚>", "〈俚〉");
            sb.Replace("<美>", "〈美〉");
            sb.Replace("<英>", "〈英〉");
            
            return sb.ToString().Trim();
        }

        private void AddTextTranslation(string text)
        {
            // Adds unstyled text with no trailing space, unlike the coloured overloads.
            txtDetails.Inlines.Add(text);
        }

        private void AddTextTranslation(System.Windows.Media.Color color, string text)
        {
            AddTextTranslation(color, text, false);
        }

        private void AddTextTranslation(System.Windows.Media.Color color, string text, bool isBold)
        {
            var run = new System.Windows.Documents.Run();
            run.Foreground = new SolidColorBrush(color);
            // Every coloured run gets one trailing space so neighbouring runs never touch. The
            // pron text " [x] " therefore ends with two spaces.
            run.Text = text + " ";
            
            if (isBold)
            {
                txtDetails.Inlines.Add(new System.Windows.Documents.Bold(run));
            }
            else
            {
                txtDetails.Inlines.Add(run);
            }
        }

        private void AddHyperlinkTranslation(string text, string uri)
        {
            // Every link is a HyperlinkExtension built with this window. new Uri throws for an
            // empty or relative address, and the calling render method's general catch reports it.
            var hyperlink = new HyperlinkExtension(this);
            hyperlink.Inlines.Add(text);
            hyperlink.NavigateUri = new Uri(uri);
            txtDetails.Inlines.Add(hyperlink);
        }

        private void SetIcon()
        {
            // Same PNG round trip as in MainWindow, but the result becomes the window's own Icon.
            Bitmap bitmap = Properties.Resources.VELVETRA.ToBitmap(); 
            MemoryStream memoryStream = new MemoryStream(); 
            bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png); 
            bitmap.Dispose();
            System.Windows.Media.ImageSourceConverter imgSourceConvert = new System.Windows.Media.ImageSourceConverter(); 
            this.Icon = (System.Windows.Media.ImageSource)imgSourceConvert.ConvertFrom(memoryStream);
        }

        #endregion

        #region ControlEvents
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseTranslation();
            }
        }

        private void txtDetails_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove is called only while the left button is down, so the pop-up can be
                // dragged by its text.
                DragMove();
            }
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CloseTranslation();
        }

        private void CloseTranslation()
        {
            // Escape and double-click both close through here, trimming the working set before
            // Close.
            Common.ReleaseMemory();
            Close();
        }
        #endregion
    }
}
