/*
 * WPF control that is drawn over a comment run, with its label showing Summary.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace easyVSViewportAdornment
{
    /// <summary>
    /// Interaction logic for CommentUI.xaml
    /// </summary>
    public partial class CommentUI : UserControl
    {
        public String Summary = String.Empty;

        public CommentUI()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(CommentUI_Loaded);
        }

        /// <summary>
        /// Summary must be set before the control loads, because the label reads it only once here,
        /// and later changes are not shown.
        /// </summary>
        void CommentUI_Loaded(object sender, RoutedEventArgs e)
        {
            label1.Content = Summary;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("test");
        }
    }
}
