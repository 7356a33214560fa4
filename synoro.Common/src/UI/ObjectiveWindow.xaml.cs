using System.Windows;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// Edits the importance of each objective in place: the sliders are bound to the container's
    /// items, so the caller reads the new weights from the same container.
    /// </summary>
    public partial class ObjectiveWindow : synoroWindow
    {
        public ObjectiveWindow(ObjectivesContainer objectives)
        {
            InitializeComponent();
            ICObjectives.ItemsSource = objectives.Items;
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
