/*
 * Holds one assignment of a job to a resource: an amount, a duration, the linked Job and Resource,
 * a vertical position Y and an IsArranged flag. Each stored property's setter writes its field and
 * then passes the property's name to OnPropertyChanged from the AObject base. Tag, ToolTip and
 * VisGap are plain auto-properties that call nothing when they change. CompletionDate is not
 * stored but derived from the linked Job on every read.
 */
namespace Synoro.OptimizationSuite.Visualization.Data
{
    public class Assignment : AObject
    {
        #region variables

        private double mAmount;

        private double mDuration;

        private Job mJob;

        private Resource mResource;

        private double mY;

        private bool mIsArranged;

        #endregion



        #region properties

        public double Amount
        {
            get
            {
                return mAmount;
            }

            set
            {
                mAmount = value;

                OnPropertyChanged("Amount");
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



        public Job Job
        {
            get
            {
                return mJob;
            }

            set
            {
                mJob = value;

                OnPropertyChanged("Job");
            }
        }



        public Resource Resource
        {
            get
            {
                return mResource;
            }

            set
            {
                mResource = value;

                OnPropertyChanged("Resource");
            }
        }



        /// <summary>
        /// Adds this assignment's own Duration, not the job's, to its Job's StartingDate: a job
        /// starting at 10 with an assignment duration of 4 gives 14. Job must be set before this is
        /// read, or the access to StartingDate throws.
        /// </summary>
        public double CompletionDate
        {
            get
            {
                return this.Job.StartingDate + this.Duration;
            }
        }



        public double Y
        {
            get
            {
                return mY;
            }

            set
            {
                mY = value;

                OnPropertyChanged("Y");
            }
        }



        public bool IsArranged
        {
            get
            {
                return mIsArranged;
            }

            set
            {
                mIsArranged = value;

                OnPropertyChanged("IsArranged");
            }
        }

        #endregion

        public object Tag
        {
            get;
            set;
        }



        /// <summary>
        /// IsArranged goes through its setter, so construction already passes "IsArranged" to
        /// OnPropertyChanged even though false is the default; VisGap starts at 0.
        /// </summary>
        public Assignment()
        {
            this.IsArranged = false;

            this.VisGap = 0;
        }

        public string ToolTip
        {
            get;
            set;
        }

        public double VisGap
        {
            get;
            set;
        }
    }
}
