using System;
using System.Windows.Documents;
using System.Windows; //引入Windows命名空间
using System.Diagnostics;//引入系统诊断命名空间
using System.Windows.Controls; //引入Windows.Controls命名空间
using System.Windows.Navigation; //引入导航类
using System.Net;  //引入系统网络传输命名空间
using System.IO;//引入系统IO操作命名空间

namespace MiniDict
{
    /// <summary>
    /// 扩展超链接
    /// </summary>
    public class HyperlinkExtension : Hyperlink
    {
        /// <summary>
        /// Window acted on by the close and search cases.
        /// </summary>
        private Window _window;
        public HyperlinkExtension(Window window)
        {
            _window = window;
            this.RequestNavigate += new RequestNavigateEventHandler(HyperlinkExtension_RequestNavigate);
        }


        void HyperlinkExtension_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var ele = e.Source as Hyperlink;
            // Links built with Inlines.Add(string) have a Run as their first inline, and its text
            // picks the action.
            var run = ele.Inlines.FirstInline as Run;
            string txt = run.Text.Trim();
            if (txt == "[关闭]")
            {
                this._window.Close();
                return;
            }

            if (txt == "[发音]")
            {
                PlayMp3(e.Uri);
                return;
            }

            if (e.Uri.AbsoluteUri.StartsWith("open://"))
            {
                if (this._window != null && this._window.Owner != null 
                     && this._window.Owner is MainWindow)
                {
                    var mainWindow = this._window.Owner as MainWindow;
                    mainWindow.SearchText.Text = txt;
                }
            }
            else
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
        }

        

        /// <summary>
        /// 网络播放MP3
        /// </summary>
        private void PlayMp3(Uri uri)
        {
            // MediaPlayer loads and plays asynchronously. Exceptions thrown here are swallowed, so
            // a failed pronunciation leaves the window unaffected.
            try
            {
                System.Windows.Media.MediaPlayer ply = new System.Windows.Media.MediaPlayer();
                ply.Open(uri);
                ply.Play();
            }
            catch (Exception)
            {
                               
            }
        }
    }
}
