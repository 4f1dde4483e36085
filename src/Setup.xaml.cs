/*
 * Test window that fetches one fixed dictionary lookup and shows the raw reply in the embedded
 * browser control. The HTTP request runs synchronously inside the constructor, so the window
 * finishes constructing only after the whole reply has been read.
 */
using System;
using System.Text;
using System.Windows.Media.Animation;
using System.Net;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MiniDict
{
    /// <summary>
    /// Interaction logic for Setup.xaml
    /// </summary>
    public partial class Setup : Window
    {
        #region Constructs
        public Setup()
        {
            InitializeComponent();
            // This sample markup is replaced right away by the next navigation.
            webTest.NavigateToString("Sample<b>Text</b>");
            string response = GetResponse();
            webTest.NavigateToString(response);
        }
        #endregion

        #region Methods
        private string GetResponse()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.CreateDefault(new Uri("http://dict-co.iciba.com/api/dictionary.php?w=tab"));
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // The body is read as UTF-8 text, and the response, stream and reader are all
                // disposed on return.
                return reader.ReadToEnd();
            }
        } 
        #endregion
    }
}
