/*
 * Shows the About dialog: fills the main text block from a resource string and adds one tab for
 * each signed synoro plugin that provides an AboutPluginCtrl type.
 */
using Synoro.Products.Common.Properties;
using Synoro.Products.Common.Util;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Synoro.Products.Common.UI
{
    public partial class AboutWindow : synoroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            TBinolaContent.Inlines.Add(new StringToInlineConverter() {Container = this}.Transform(CommonResources.AboutWindow_synoro_Block));
            LoadPluginTabs();
        }

        private void LoadPluginTabs()
        {
            var plugins = PluginHelper.GetinolaPlugins();
            foreach (KeyValuePair<Assembly, Dictionary<string,object>> asmKVPair in plugins)
            {
                // Matches on the simple type name in any namespace; only the first such type in
                // each plugin assembly gets a tab, headed by the registry name.
                Type[] types = asmKVPair.Key.GetTypes();
                foreach (Type t in types)
                    if (t.Name == "AboutPluginCtrl")
                    {
                        CreatePluginTab((string)asmKVPair.Value["name"], t);
                        break;
                    }
            }
        }

        private void CreatePluginTab(string name, Type t)
        {
            // Activator needs a public parameterless constructor; a type that is not a UserControl
            // gives null content and an empty tab.
            UserControl ctrl = Activator.CreateInstance(t) as UserControl;
            TabItem ti = new TabItem();
            ti.Header = name;
            ti.Content = ctrl;
            Tab.Items.Add(ti);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            HyperlinkNavigator.Open(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink's own navigation after
            // HyperlinkNavigator opens the address.
            e.Handled = true;
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ScrollViewer).ScrollToTop();
        }
    }
}
