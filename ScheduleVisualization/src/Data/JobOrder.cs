/*
 * Holds one ordering link between jobs: the other Job, a JobOrderKind, and a minimum and a maximum
 * lag. Each setter writes its field and then passes the property's name to OnPropertyChanged from
 * the AObject base. Instances sit in Job.Predecessors and Job.Successors.
 */
namespace Synoro.OptimizationSuite.Visualization.Data
{
    public class JobOrder : AObject
    {
        #region variables

        /// <summary>
        /// A JobOrder refers to one job only; the job whose list holds it is known only through
        /// that list.
        /// </summary>
        private Job mJob;

        private JobOrderKind mKind;

        private double mMinLag;

        private double mMaxLag;

        #endregion



        #region properties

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



        public JobOrderKind Kind
        {
            get
            {
                return mKind;
            }

            set
            {
                mKind = value;

                OnPropertyChanged("Kind");
            }
        }



        public double MinLag
        {
            get
            {
                return mMinLag;
            }

            set
            {
                mMinLag = value;

                OnPropertyChanged("MinLag");
            }
        }



        public double MaxLag
        {
            get
            {
                return mMaxLag;
            }

            set
            {
                mMaxLag = value;

                OnPropertyChanged("MaxLag");
            }
        }

        #endregion
    }
}
