using System.Collections.Generic;
using Xunit;

namespace MiniDict.Tests
{
    public class StringChangedEventTests
    {
        /// <summary>
        /// A word link sets MainWindow.SearchText.Text, and its Changed handler opens the popup,
        /// so every assignment must raise Changed with the word, a repeated word included.
        /// </summary>
        [Fact]
        public void EachAssignmentRaisesChangedWithTheText()
        {
            var searchText = new StringChangedEvent();
            var raised = new List<string>();
            searchText.Changed += (sender, e) => raised.Add(e.Text);

            searchText.Text = "apple";
            searchText.Text = "apple";
            searchText.Text = "fruit";

            Assert.Equal(new[] { "apple", "apple", "fruit" }, raised);
        }

        /// <summary>
        /// Text may be set before any handler is attached to Changed.
        /// </summary>
        [Fact]
        public void AssignmentWithNoHandlerKeepsTheText()
        {
            var searchText = new StringChangedEvent();

            searchText.Text = "apple";

            Assert.Equal("apple", searchText.Text);
        }
    }
}
