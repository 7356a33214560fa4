using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// Base window.
    /// Adds special dependency properties for project-specific
    /// elements of chrome.
    /// Also handles the close button and dragging by the title.
    /// </summary>
    public class synoroWindow : Window
    {
        private FrameworkElement mTitle;
        private Button mClose;

        /// <summary>
        /// Element the window style places in the title area. The style binds to these area
        /// properties through DataContext, and derived XAML fills them.
        /// </summary>
        public FrameworkElement DialogTitleArea
        {
            get { return (FrameworkElement)GetValue(DialogTitleAreaProperty); }
            set { SetValue(DialogTitleAreaProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DialogTitleArea.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DialogTitleAreaProperty =
            DependencyProperty.Register("DialogTitleArea",
                typeof(FrameworkElement), typeof(synoroWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Panel DialogSubTitleArea
        {
            get { return (Panel)GetValue(DialogSubTitleAreaProperty); }
            set { SetValue(DialogSubTitleAreaProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DialogSubTitleArea.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DialogSubTitleAreaProperty =
            DependencyProperty.Register("DialogSubTitleArea",
                typeof(Panel), typeof(synoroWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Main content panel; AboutWindow puts its tab control here.
        /// </summary>
        public Panel DialogMainArea
        {
            get { return (Panel)GetValue(DialogMainAreaProperty); }
            set { SetValue(DialogMainAreaProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DialogMainArea.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DialogMainAreaProperty =
            DependencyProperty.Register("DialogMainArea",
                typeof(Panel), typeof(synoroWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Button row; AboutWindow puts its OK button here.
        /// </summary>
        public Panel DialogButtonArea
        {
            get { return (Panel)GetValue(DialogButtonAreaProperty); }
            set { SetValue(DialogButtonAreaProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DialogButtonArea.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DialogButtonAreaProperty =
            DependencyProperty.Register("DialogButtonArea",
                typeof(Panel), typeof(synoroWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public synoroWindow()
        {
            var dict = new ResourceDictionary();
            // The style is assigned here, before a derived class runs InitializeComponent, so a
            // Style set in derived markup replaces it.
            Uri resourceLocater = new Uri("pack://application:,,,/synoro.Common;component/UI/Themes/synoroWindowDictionary.xaml");
            dict.Source = resourceLocater;
            Style = (Style)dict["synoroWindowStyle"];

            DataContext = this;//-- Leave this in here so that the Style (above) can bind to the properties defined in this dialog.

            this.Loaded += synoroWindow_Loaded;
        }

        /// <summary>
        /// Template parts are looked up on Loaded, once the template has been applied. PART_Title
        /// is optional. PART_Close must exist in the template and be a Button, because it is used
        /// without a null check.
        /// </summary>
        private void synoroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mTitle = (FrameworkElement)Template.FindName("PART_Title", this);
            if (mTitle != null)
            {
                mTitle.MouseLeftButtonDown += OnTitleMouseLeftButtonDown;
            }
            mClose = (Button)Template.FindName("PART_Close", this);
            mClose.Click += OnClose_Click;
        }

        private void OnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove needs the left button held down, which is the case inside this handler.
        /// </summary>
        private void OnTitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
