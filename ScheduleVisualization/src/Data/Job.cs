/*
 * Describes one job: an ID, a starting date and duration, a parent job named by a string, its
 * assignments, its ordering links to other jobs, an optional color and an IsEnabled flag. Each
 * setter writes its field and then passes the property's name to OnPropertyChanged from the
 * AObject base. The constructor creates the three collections empty. Nothing in this class sets
 * Assignment.Job or mirrors Predecessors and Successors between jobs.
 */
using System.Collections.ObjectModel;

using System.Windows.Media;



namespace Synoro.OptimizationSuite.Visualization.Data
{
    public class Job : AObject
    {
        #region variables

        // Held boxed, so that Job loads where no WPF assembly is present (e.g. under Mono).
        private object mColor;

        private bool mIsColorSet;

        private string mID;

        private double mStartingDate;

        private double mDuration;

        private string mParentJob;

        private ObservableCollection<Assignment> mAssignments;

        private ObservableCollection<JobOrder> mPredecessors;

        private ObservableCollection<JobOrder> mSuccessors;

        private bool mIsEnabled;

        #endregion



        #region properties

        public Color Color
        {
            get
            {
                // A color that was never set is a null box, so it is read back as default(Color)
                // instead of failing on the unboxing cast.
                return mColor == null ? default(Color) : (Color)mColor;
            }

            set
            {
                // Boxes the color and sets IsColorSet before notifying Color, so the IsColorSet
                // notification comes first. Setting IsColorSet to false later does not clear the
                // stored color, and Color still returns it.
                mColor = value;

                this.IsColorSet = true;

                OnPropertyChanged("Color");
            }
        }



        public bool IsColorSet
        {
            get
            {
                return mIsColorSet;
            }

            set
            {
                mIsColorSet = value;

                OnPropertyChanged("IsColorSet");
            }
        }



        public string ID
        {
            get
            {
                return mID;
            }

            set
            {
                mID = value;

                OnPropertyChanged("ID");
            }
        }



        public double StartingDate
        {
            get
            {
                return mStartingDate;
            }

            set
            {
                mStartingDate = value;

                OnPropertyChanged("StartingDate");
            }
        }



        public double Duration
        {
            get
            {
                return mDuration;
            }

            set
            {
                mDuration = value;

                OnPropertyChanged("Duration");
            }
        }



        /// <summary>
        /// ParentJob is kept as a string, not a Job reference, so nothing here resolves it to a
        /// Job.
        /// </summary>
        public string ParentJob
        {
            get
            {
                return mParentJob;
            }

            set
            {
                mParentJob = value;

                OnPropertyChanged("ParentJob");
            }
        }



        public ObservableCollection<Assignment> Assignments
        {
            get
            {
                return mAssignments;
            }

            set
            {
                mAssignments = value;

                OnPropertyChanged("Assignments");
            }
        }



        public ObservableCollection<JobOrder> Predecessors
        {
            get
            {
                return mPredecessors;
            }

            set
            {
                mPredecessors = value;

                OnPropertyChanged("Predecessors");
            }
        }



        public ObservableCollection<JobOrder> Successors
        {
            get
            {
                return mSuccessors;
            }

            set
            {
                mSuccessors = value;

                OnPropertyChanged("Successors");
            }
        }

        #endregion



        /// <summary>
        /// Color reads as the default Color until one is assigned; IsColorSet tells the two cases
        /// apart.
        /// </summary>
        public Job()
        {
            // Goes through the setter, so an IsColorSet notification is sent during construction
            // even though the value is already false.
            this.IsColorSet = false;

            Assignments = new ObservableCollection<Assignment>();

            Predecessors = new ObservableCollection<JobOrder>();

            Successors = new ObservableCollection<JobOrder>();
        }



        /// <summary>
        /// The constructor does not set IsEnabled, so a new job starts with IsEnabled false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }

            set
            {
                mIsEnabled = value;

                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
