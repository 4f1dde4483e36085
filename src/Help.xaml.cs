/*
 * Builds a topmost help window whose text is put together at construction by appending inlines to
 * txtHelp in call order: bold headings, plain sentences, red bold key names and examples, and
 * blank lines. A version line taken from the assembly's full name comes next, followed by two
 * HyperlinkExtension links that are given this window. Clicking the "[关闭]" link closes the window
 * through the link's own navigate handler. The window also closes on Esc or a double click, and it
 * can be dragged with the left mouse button.
 */
using System;

using System.Windows; //引入Windows命名空间
using System.Windows.Controls; //引入Windows.Controls命名空间
using System.Windows.Documents;
using System.IO; //引入IO操作命名空间
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;//引入系统诊断命令空格
using System.Text.RegularExpressions; //引入正则表达式操作命名空间
using System.Net; //引入系统网络传输命名空间

namespace MiniDict
{
    /// <summary>
    /// Help.xaml 的交互逻辑
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
            // Sets the title-bar icon from an embedded resource before any text is added.
            SetIcon();

            // Keeps the help above other windows, including the window it was opened from.
            this.Topmost = true;

            // Each section follows the same pattern: a bold heading, then explanation runs, then
            // two newlines that leave a blank line before the next heading. Moving these calls
            // moves the text, because inlines display in the order they are added.
            AddTextHelp("翻译：", true); 
            AddTextHelp("在输入框中输入要查询的英文或中文，按回车进行翻译。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("打开网页：", true);
            AddTextHelp("在输入框中输入网址，按回车打开网站，如：输入“");
            AddTextHelp(System.Windows.Media.Colors.Red, "velvetra.com", true);
            AddTextHelp("”回车后，打开“迷你软件”主页。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("搜索：", true);
            AddTextHelp("在关键字前或后加“");
            AddTextHelp(System.Windows.Media.Colors.Red, "?", true);
            AddTextHelp("”号，或同时按下“");
            AddTextHelp(System.Windows.Media.Colors.Red, "Shift + Enter", true);
            AddTextHelp("”可进行Google搜索。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("运行命令：", true);
            AddTextHelp("在关键字前加“");
            AddTextHelp(System.Windows.Media.Colors.Red, ">", true);
            AddTextHelp("”或同时按下“");
            AddTextHelp(System.Windows.Media.Colors.Red, "Ctrl + Enter", true);
            AddTextHelp("”可执行命令，如：输入“");
            AddTextHelp(System.Windows.Media.Colors.Red, ">calc", true);
            AddTextHelp("”回车后，打开计算器。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("关闭窗体：", true);
            AddTextHelp("选中窗体并按下“");
            AddTextHelp(System.Windows.Media.Colors.Red, "Esc", true);
            AddTextHelp("”键，或单击窗体中的“关闭”按钮。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("帮助：", true);
            AddTextHelp("在输入框中输入“");
            AddTextHelp(System.Windows.Media.Colors.Red, "?", true);
            AddTextHelp("”,按回车，或按下“");
            AddTextHelp(System.Windows.Media.Colors.Red, "F1", true);
            AddTextHelp("”查看帮助。");
            AddTextHelp(Environment.NewLine);
            AddTextHelp(Environment.NewLine);

            AddTextHelp("退出：", true);
            AddTextHelp("在输入框中输入“");
            AddTextHelp(System.Windows.Media.Colors.Red, "q", true);
            AddTextHelp("”,按回车退出。");
            // The last section ends with a single newline, and the version block adds the second
            // one.
            AddTextHelp(Environment.NewLine);

            string versionInfo = this.GetType().Assembly.FullName;
            int index;
            index = versionInfo.IndexOf("Version=");
            if (index != -1)
            {
                index += 8;
                // Requires at least one character after the marker before taking the substring.
                if (versionInfo.Length > index)
                {
                    versionInfo = versionInfo.Substring(index);
                    index = versionInfo.IndexOf(",");
                    // With no comma after the number, the version is not shown at all.
                    if (index != -1)
                    {
                        versionInfo = versionInfo.Substring(0, index);
                        AddTextHelp(Environment.NewLine);
                        AddTextHelp("当前版本：" + versionInfo, true);
                        AddTextHelp(Environment.NewLine);
                    }
                }
            }

            // The links are added last so they appear after the version line.
            AddClose();
        }

        private void AddTextHelp(string text)
        {
            AddTextHelp(text, false);
        }

        /// <summary>
        /// Bold wraps the Run, so the text keeps the default colour.
        /// </summary>
        private void AddTextHelp(string text, bool isBold)
        {
            if (isBold)
                this.txtHelp.Inlines.Add(new Bold(new Run(text)));
            else
                this.txtHelp.Inlines.Add(new Run(text));
        }

        /// <summary>
        /// Used for the red key names. The colour goes on the Run as a solid brush, and Bold wraps
        /// that Run.
        /// </summary>
        private void AddTextHelp(System.Windows.Media.Color color, string text, bool isBold)
        {
            Run run = new Run();
            run.Foreground = new System.Windows.Media.SolidColorBrush(color);
            run.Text = text;
   
            if (isBold)
                this.txtHelp.Inlines.Add(new Bold(run));
            else
                this.txtHelp.Inlines.Add(run);
        }

        private void AddClose()
        {        
            AddTextHelp(Environment.NewLine);
            // HyperlinkExtension recognises this link by its exact text "[关闭]" and closes the
            // window, so the label must not change.
            AddHyperlinkHelp("[关闭]", "http://www.velvetra.com");
            AddTextHelp("     ");
            // Any label other than "[关闭]" or "[发音]" makes the link start its NavigateUri with
            // Process.Start.
            AddHyperlinkHelp("[检查更新]", "http://www.velvetra.com");
        }

        private void AddHyperlinkHelp(string text, string uri)
        {
            // Passing this window lets the link close it.
            HyperlinkExtension hp = new HyperlinkExtension(this);
            hp.Inlines.Add(text);
            // new Uri throws on a relative or malformed address.
            hp.NavigateUri = new Uri(uri);
            this.txtHelp.Inlines.Add(hp);
        }

        private void SetIcon()
        {
            // The icon resource is converted to a bitmap, saved as PNG into memory, and the bitmap
            // is disposed once its bytes are in the stream.
            System.Drawing.Bitmap btmp = Properties.Resources.VELVETRA.ToBitmap();
            MemoryStream ms = new MemoryStream();
            btmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            btmp.Dispose();
            ImageSourceConverter imgsc = new ImageSourceConverter();
            this.Icon = (ImageSource)imgsc.ConvertFrom(ms);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close(); //关闭窗体
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which is why the other buttons
            // are filtered out.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();// 允许窗体通过拖动移动
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click anywhere in the window forces a collection and then closes.
            GC.Collect();//回收垃圾
            this.Close(); //关闭窗体
        }
    }
}
