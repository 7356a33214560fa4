/*
 * Reads a JSON schedule file into a Data.Input model and builds one time-bar-bound row per
 * resource, plus a legend of job colours. Load drives the flow: ReadInput creates resources and
 * jobs, links assignments and precedence, and colours jobs, then Load renames resources, sizes
 * rows by capacity and fills the grid. Resource rows, the option checkboxes and the statistics
 * button share state through Globals.Instance, which Load resets and then fills. The statistics
 * dialog only opens after a loaded file reports output.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Data = Synoro.OptimizationSuite.Visualization.Data;
using System.Web.Script.Serialization;
using Synoro.OptimizationSuite.Visualization.Util;
using Synoro.Products.ProductionPlanner.ScheduleVisualization;

namespace Synoro.OptimizationSuite.Visualization
{
    public partial class ScheduleVizCtrl : UserControl
    {
        /// <summary>
        /// Row height per capacity unit is NORMALHEIGHT unless the largest resource would then
        /// exceed MAXHEIGHT, in which case the unit is shrunk so that resource is exactly
        /// MAXHEIGHT.
        /// </summary>
        private const int MAXHEIGHT = 100;
        private const int NORMALHEIGHT = 40;
        /// <summary>
        /// Legend entries, one per distinct parent value collected while reading jobs, rebuilt by
        /// ColorizeJobs on each load.
        /// </summary>
        private List<JobWithColor> JobWithColorItems;
        
        private double mMaxCapacity;
        private double mHeightPerCapacity;

        Data.Input mInput;

        /// <summary>
        /// Legend item pairing a parent ID with the base brush given to that group's jobs.
        /// </summary>
        public class JobWithColor
        {
            public string ID { get; set; }
            public System.Windows.Media.Brush Color { get; set; }
        };

        public ScheduleVizCtrl()
        {
            InitializeComponent();  
        }

        public void Load(string filename, List<string> machineNames, DateTime referenceDate)
        {
            // Reset runs first because ReadInput sets ContainsOperations and ContainsPrecedence on
            // this same shared instance.
            Globals.Instance.Reset();

            BtStatistics.IsEnabled = true;

            TimeBar.Visibility = Visibility.Visible;
                      
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.RegisterConverters(new[] { new JsonConverter() });
            string stringIn = "";
            using (TextReader reader = File.OpenText(filename))
            {
                stringIn = reader.ReadToEnd();
            }
            dynamic data = jss.Deserialize<dynamic>(stringIn);

            ReadInput(data);

            Globals.Instance.ReferenceDate = referenceDate;

            int row = 0;

            // First throws if the file has no resources; the visible range spans the earliest
            // start and latest finish over all resources.
            double minValue = mInput.Resources.OrderBy(x => x.EarliestStarted).First().EarliestStarted;
            double maxValue = mInput.Resources.OrderByDescending(x => x.LastFinished).First().LastFinished;

            TimeBar.MinValue = minValue;
            TimeBar.MaxValue = maxValue;
            TimeBar.CurMinValue = minValue;
            TimeBar.CurMaxValue = maxValue;

            mMaxCapacity = 0.0;
            int i = 0;
            // Renaming happens after ReadInput, so assignments were already linked by the file's
            // own resource IDs; machineNames is matched by position and needs at least one entry
            // per resource.
            foreach (var r in mInput.Resources)
            {
                r.ID = machineNames[i++];
                mMaxCapacity = Math.Max(mMaxCapacity, r.Capacity);
            }

            // Example: largest capacity 4 gives 40 * 4 = 160 > 100, so each unit becomes 100 / 4 =
            // 25 and a capacity-2 row is 50 high; with largest capacity 2 (80) the unit stays 40.
            mHeightPerCapacity = NORMALHEIGHT;
            if (mHeightPerCapacity * mMaxCapacity > MAXHEIGHT)
            {
                mHeightPerCapacity = MAXHEIGHT / mMaxCapacity;
            }

            ResourceGrid.Children.Clear();
            ResourceGrid.RowDefinitions.Clear();

            foreach (var r in mInput.Resources)
            {
                CreateResourceRow(ResourceGrid, r, row++);
            }

            OptionsPanel.Visibility = mInput.FileVersion >= 2.0M ? Visibility.Visible : Visibility.Collapsed;

            Globals.Instance.Input = mInput;
            CBHighlightOperations.IsChecked = Globals.Instance.ShowOperations = false;
            CBHighlightPrecedence.IsChecked = Globals.Instance.ShowPrecedence = false;

            // The version check above may be overridden here: if the file has neither operations
            // nor precedence, the whole panel is hidden.
            if (Globals.Instance.ContainsPrecedence || Globals.Instance.ContainsOperations)
            {
                CBHighlightOperations.Visibility = Globals.Instance.ContainsOperations ? Visibility.Visible : Visibility.Collapsed;
                CBHighlightPrecedence.Visibility = Globals.Instance.ContainsPrecedence ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                OptionsPanel.Visibility = Visibility.Hidden;
            }

            LvJobs.ItemsSource = JobWithColorItems;
        }

        private void ReadInput(dynamic data)
        {
            mInput = new Data.Input();
            // Files without a readable version are treated as version 1, which skips predecessor
            // data.
            mInput.FileVersion = 1.0M;
            try
            {
                if (data.version != null)
                {
                    mInput.FileVersion = Convert.ToDecimal(data.version.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch
            {  }

            mInput.InputFile = data.input.ToString();
            
            mInput.IsOutputAvailable = false;
   
            try
            {
                if (data.output != null)
                {
                    mInput.IsOutputAvailable = true;
                    mInput.OutputFile = data.output.ToString();
                }
            }
            catch
            { }

            // The objective is stored as a magnitude, so a negative value in the file is shown as
            // positive.
            mInput.Objective = Math.Abs((double)data.objective);
            mInput.Invalidity = (double)data.invalidity;
            mInput.TimeResolution = Convert.ToDouble(data.timeresolution.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            mInput.RunTime = Convert.ToDouble(data.runtime);
            mInput.CreationDate = Convert.ToDateTime(data.creationdate);

            foreach (var r in data.resources)
            {
                Data.Resource resource = new Data.Resource()
                {
                    ID = (string)r["id"],
                    Capacity = (double)r["capacity"],
                };

                mInput.Resources.Add(resource);
            }

            HashSet<string> parents = new HashSet<string>();
            
            // Job times are scaled by TimeResolution: startingdate 12 with resolution 0.5 becomes
            // 6.
            foreach (var j in data.jobs)
            {
                Data.Job job = new Data.Job()
                {
                    ID = (string)j["id"], 
                    StartingDate = (double)j["startingdate"] * mInput.TimeResolution,
                    Duration = (double)j["duration"] * mInput.TimeResolution,
                };

                // A missing parent key leaves ParentJob empty without adding it to parents; a
                // present but empty parent adds "" to the set, so those jobs form one colour
                // group.
                try
                {
                    job.ParentJob = j["parent"].ToString();
                    if (!String.IsNullOrEmpty(job.ParentJob))
                    {
                        Globals.Instance.ContainsOperations = true;
                    }
                    parents.Add(job.ParentJob);
                }
                catch (Exception)
                {
                    job.ParentJob = "";
                }
       
                foreach (var a in j["assignments"])
                {
                    Data.Assignment assignment = new Data.Assignment()
                    {
                        Job = job,
                        Amount = (double)a["amount"],
                        Duration = (double)a["duration"] * mInput.TimeResolution

                    };

                    string resId = (string)a["resource"];

                    // An assignment naming a resource that is not in the file is dropped and never
                    // attached to the job.
                    Data.Resource resource = mInput.Resources.Where(x => x.ID == resId).FirstOrDefault();
                    if (resource != null)
                    {
                        assignment.Resource = resource;
                        resource.Assignments.Add(assignment);
                        job.Assignments.Add(assignment);
                    }
                }

                mInput.Jobs.Add(job);
            }

            // A second pass is needed because predecessors refer to jobs by ID, and a referenced
            // job may appear later in the file than the job that names it.
            if (mInput.FileVersion >= 2.0M)
            {
                foreach (var j in data.jobs)
                {
                    // First throws if no job has this ID.
                    Data.Job job = mInput.Jobs.First(x => x.ID == j["id"]);

                    ReadExtendedJobDataV2(job, j);
                }
            }
            // Colouring runs after all jobs exist, since it groups them by parent over the full
            // job list.
            ColorizeJobs(parents);

            foreach (var r in mInput.Resources)
            {
                // Each resource rearranges its jobs after every assignment has been attached.
                r.RearrangeJobs(true);
            }
        }

        /// <summary>
        /// Each predecessor record yields two links: one on this job's Predecessors pointing to the
        /// earlier job, and a mirror on that job's Successors pointing back with the same kind and
        /// lags.
        /// </summary>
        private void ReadExtendedJobDataV2(Data.Job job, dynamic data)
        {
            foreach (var pred in data["predecessors"])
            {
                Globals.Instance.ContainsPrecedence = true;
                Data.JobOrder order = new Data.JobOrder();
                order.Job = mInput.Jobs.First(x => x.ID == pred["job"]);
                order.Kind = (Data.JobOrderKind)pred["kind"];
                // The literal strings "-infinity" and "infinity" map to unbounded lags; numeric
                // lags are scaled by TimeResolution like job times.
                if (pred["minlag"].ToString() == "-infinity")
                {
                    order.MinLag = Double.NegativeInfinity;
                }
                else
                {
                    order.MinLag = (double)pred["minlag"] * mInput.TimeResolution;
                }
                if (pred["maxlag"].ToString() == "infinity")
                {
                    order.MaxLag = Double.PositiveInfinity;
                }
                else
                {
                    order.MaxLag = (double)pred["maxlag"] * mInput.TimeResolution;
                }
                job.Predecessors.Add(order);

                Data.JobOrder suc = new Data.JobOrder()
                {
                    Job = job,
                    Kind = order.Kind,
                    MinLag = order.MinLag,
                    MaxLag = order.MaxLag,

                };
                order.Job.Successors.Add(suc);
            }
        }

        /// <summary>
        /// Adjust job colors:
        /// 1) jobs belonging to the same operation get the same color
        /// 2) if brightness is too high, jobs are darkened
        /// </summary>
        private void ColorizeJobs(HashSet<string> parents)
        {
            JobWithColorItems = new List<JobWithColor>();
            // The palette is every public static property of Colors, walked by index and converted
            // from its name.
            PropertyInfo[] colorInfos =  typeof(Colors).GetProperties();
            int currentIndex = 0;
            BrushConverter bc = new BrushConverter();
            // A fixed seed makes the same input produce the same colours on every load.
            Random r = new Random(17);
            foreach (var parent in parents)
            {
                PropertyInfo info = colorInfos[currentIndex];
                Color color;
                ColorHSL hsl;
                int i = 0;
                // Up to five palette entries are tried while lightness exceeds 220; if all five
                // are too light, the fifth is kept anyway.
                do
                {
                    info = colorInfos[currentIndex];
                    currentIndex = (currentIndex + 1 ) % colorInfos.Count();
                    color = ((SolidColorBrush)bc.ConvertFromString(info.Name)).Color;
                    hsl =  ColorHSL.FromRGBToHSL(color);
                    i++;
                } while (i < 5 && hsl.L > 220);

                IEnumerable<Data.Job> allJobsWithParent = mInput.Jobs.Where(x => x.ParentJob == parent);
                double[] hsv = ColorHSL.ToHSV(color);
                // Near-full saturation is replaced by a random value in 0.05 to 0.39, and
                // near-full brightness by 0.40 to 0.89, because Next's upper bound is exclusive.
                if (hsv[1] > 0.95)
                {
                    hsv[1] = Convert.ToDouble(r.Next(5, 40)) / 100.0;
                }
                if (hsv[2] > 0.95)
                {
                    hsv[2] = Convert.ToDouble(r.Next(40, 90)) / 100.0;
                }
                
                // Saturation step for the group: base saturation 0.2 with 4 jobs gives (0.8 / 4) /
                // 2 = 0.1, so the jobs get 0.2, 0.3, 0.4 and 0.5; with 20 jobs the step 0.02 is
                // raised to the 0.05 floor and capped at 1.0.
                double satDiff = Math.Max(0.05, (1.0 - hsv[1]) / allJobsWithParent.Count() / 2.0);
                color = ColorHSL.FromHSV(hsv[0], hsv[1], hsv[2]);
                // The legend shows the base colour, which is also the colour of the group's first
                // job.
                JobWithColorItems.Add(new JobWithColor() { ID = parent, Color = new SolidColorBrush(color) });
                foreach (var j in allJobsWithParent)
                {
                    j.Color = color;
                    hsv = ColorHSL.ToHSV(color);
                    double newSat = Math.Min(hsv[1] + satDiff, 1.0);
                    color = ColorHSL.FromHSV(hsv[0], newSat, hsv[2]);
                }
            }

            // Jobs not coloured by a parent group get a palette entry of their own.
            foreach (var j in mInput.Jobs)
            {
                if (!j.IsColorSet)
                {
                    PropertyInfo info = colorInfos[currentIndex];
                    Color color;
                    ColorHSL hsl;
                    int i = 0;
                    do
                    {
                        info = colorInfos[currentIndex];
                        // This pass steps seven entries at a time, continuing from where the
                        // parent pass stopped.
                        currentIndex = (currentIndex + 7) % colorInfos.Count();
                        color = ((SolidColorBrush)bc.ConvertFromString(info.Name)).Color;
                        hsl = ColorHSL.FromRGBToHSL(color);
                        i++;
                    } while (i < 5 && hsl.L > 220);
                    j.Color = color;
                }
            }

        }
     

        private void CreateResourceRow(Grid g, Data.Resource r, int row)
        {
            RowDefinition rd = new RowDefinition();
            // Auto height lets the row follow the ResourceView's fixed height of capacity times
            // the height per unit.
            rd.Height = new GridLength(1, GridUnitType.Auto);
            g.RowDefinitions.Add(rd);

            StackPanel panel = new StackPanel();

            panel.SetValue(Grid.RowProperty, row);
            panel.SetValue(Grid.ColumnProperty, 0);
            panel.Style = (Style)this.FindResource("ResourceElement");
            panel.Orientation = Orientation.Vertical;

            Views.ResourceView rv = new Views.ResourceView()
            {
                Resource = r,
                FontFamily = new FontFamily("Calibri"),
                FontSize = 14.0,
                Style = (Style)this.FindResource("ResourceViewElement"),
                Height = mHeightPerCapacity * r.Capacity
            };

            // All four bindings tie the view to the shared TimeBar, so moving or zooming the time
            // bar updates every resource row at once.
            rv.SetBinding(Views.ResourceView.MinValueProperty, new Binding()
            {
                Source = TimeBar,
                Path = new PropertyPath(Util.TimeBar.MinValueProperty)
            });
            rv.SetBinding(Views.ResourceView.MaxValueProperty, new Binding()
            {
                Source = TimeBar,
                Path = new PropertyPath(Util.TimeBar.MaxValueProperty)
            });
            rv.SetBinding(Views.ResourceView.SelectedMinValueProperty, new Binding()
            {
                Source = TimeBar,
                Path = new PropertyPath(Util.TimeBar.CurMinValueProperty)
            });
            rv.SetBinding(Views.ResourceView.SelectedMaxValueProperty, new Binding()
            {
                Source = TimeBar,
                Path = new PropertyPath(Util.TimeBar.CurMaxValueProperty)
            });

            panel.Children.Add(rv);
            g.Children.Add(panel);
        }

        private void CBHighlightPrecedence_Checked(object sender, RoutedEventArgs e)
        {
            // Mirrors the checkbox into the shared Globals flag that resource views read.
            Globals.Instance.ShowPrecedence = (bool)CBHighlightPrecedence.IsChecked;
        }

        private void CBHighlightOperations_Checked(object sender, RoutedEventArgs e)
        {
            Globals.Instance.ShowOperations = (bool)CBHighlightOperations.IsChecked;
        }

        private void BtStatistics_Click(object sender, RoutedEventArgs e)
        {
            // Statistics only exist for files that named an output.
            if (mInput != null && mInput.IsOutputAvailable)
            {
                string objective = string.Format("{0:0.###}", mInput.Objective);
                // RunTime seconds are added to the default DateTime and only the time of day is
                // printed, so 90000 seconds shows as 01:00:00.
                DateTime dt = new DateTime();
                dt = dt.AddSeconds(mInput.RunTime);
                string buildingTime = dt.ToString("HH:mm:ss");
                string creationDate = mInput.CreationDate.ToString(Globals.DateFormatString);
                string invalidity = string.Format("{0:0.###}", mInput.Invalidity);
                string objectiveAsDate = "";
                // Adding then subtracting the reference date turns the objective into a span of
                // that many seconds: 3725 gives 01:02:05.
                TimeSpan ts = Globals.Instance.ReferenceDate.AddSeconds(mInput.Objective) - Globals.Instance.ReferenceDate;
                objectiveAsDate = ts.ToString();

                StatisticsWindow s = new StatisticsWindow(creationDate, buildingTime, objectiveAsDate, objective, invalidity);
                s.ShowDialog();
            }
        }
    }
}
