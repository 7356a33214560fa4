using System.Windows;

namespace Synoro.OptimizationSuite.Visualization
{
    /// <summary>
    /// Shows the details of an optimisation result: when it was made, how long the optimiser ran,
    /// the objective as a duration and as a number, and the invalidity.
    /// </summary>
    public partial class StatisticsWindow : Window
    {
        public StatisticsWindow(string creationDate, string runTime, string makespan, string objective, string invalidity)
        {
            InitializeComponent();

            TBOptimizationDate.Text = creationDate;
            TBRuntime.Text = runTime;
            TBMakespan.Text = makespan;
            TBObjective.Text = objective;
            TBInvalidity.Text = invalidity;
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
