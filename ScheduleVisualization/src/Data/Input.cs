/*
 * Collects one loaded scheduling problem: its resources and jobs, the input and output file names,
 * the numbers named Objective, Invalidity, RunTime and TimeResolution, a file version and a
 * creation date. Each setter writes its field and then passes the property's name to
 * OnPropertyChanged from the AObject base. Setting InputFile also derives ProblemName from that
 * path, so ProblemName follows the last non-empty InputFile unless ProblemName is set again
 * afterwards. The constructor starts Resources and Jobs as empty collections.
 */
using System.Collections.ObjectModel;

using System.IO;

using System;



namespace Synoro.OptimizationSuite.Visualization.Data
{
    public class Input : AObject
    {
        #region variables

        private decimal mFileVersion;

        private ObservableCollection<Resource> mResources;

        private ObservableCollection<Job> mJobs;

        private string mInputFile;

        private bool mIsOutputAvailable;

        private string mOutputFile;

        private string mProblemName;

        private Double mObjective;

        private Double mInvalidity;

        private Double mRunTime;

        private Double mTimeResolution;

        private DateTime mCreationDate;

        #endregion



        #region properties

        public decimal FileVersion
        {
            get
            {
                return mFileVersion;
            }

            set
            {
                mFileVersion = value;

                OnPropertyChanged("FileVersion");
            }
        }



        public ObservableCollection<Resource> Resources
        {
            get
            {
                return mResources;
            }

            set
            {
                mResources = value;

                OnPropertyChanged("Resources");
            }
        }



        public ObservableCollection<Job> Jobs
        {
            get
            {
                return mJobs;
            }

            set
            {
                mJobs = value;

                OnPropertyChanged("Jobs");
            }
        }



        public string InputFile
        {
            get
            {
                return mInputFile;
            }

            set
            {
                mInputFile = value;

                OnPropertyChanged("InputFile");

                // Runs after the InputFile notification, so a listener sees InputFile change first
                // and ProblemName second.
                SetProblemName();
            }
        }



        public bool IsOutputAvailable
        {
            get
            {
                return mIsOutputAvailable;
            }

            set
            {
                mIsOutputAvailable = value;

                OnPropertyChanged("IsOutputAvailable");
            }
        }



        public string OutputFile
        {
            get
            {
                return mOutputFile;
            }

            // Setting OutputFile leaves IsOutputAvailable untouched; the two are set
            // independently.
            set
            {
                mOutputFile = value;

                OnPropertyChanged("OutputFile");             
            }
        }




        public string ProblemName
        {
            get
            {
                return mProblemName;
            }

            set
            {
                mProblemName = value;

                OnPropertyChanged("ProblemName");
            }
        }



        public double Objective
        {
            get
            {
                return mObjective;
            }

            set
            {
                mObjective = value;

                OnPropertyChanged("Objective");
            }
        }



        public double Invalidity
        {
            get
            {
                return mInvalidity;
            }

            set
            {
                mInvalidity = value;

                OnPropertyChanged("Invalidity");
            }
        }



        public double RunTime
        {
            get
            {
                return mRunTime;
            }

            set
            {
                mRunTime = value;

                OnPropertyChanged("RunTime");
            }
        }



        public double TimeResolution
        {
            get
            {
                return mTimeResolution;
            }

            set
            {
                mTimeResolution = value;

                OnPropertyChanged("TimeResolution");
            }
        }


        public DateTime CreationDate
        {
            get
            {
                return mCreationDate;
            }

            set
            {
                mCreationDate = value;

                OnPropertyChanged("CreationDate");
            }
        }

        #endregion

        /// <summary>
        /// Drops the directory and cuts the file name at its first dot, not its last:
        /// "runs/plant.v2.xml" gives "plant.v2.xml", whose first dot is at index 5, so ProblemName
        /// becomes "plant". A name with no dot is used whole, and a name that starts with a dot
        /// yields an empty string.
        /// </summary>
        private void SetProblemName()
        {
            // For a null or empty InputFile nothing is written, so the previous ProblemName stays.
            if (!string.IsNullOrEmpty(InputFile))
            {
                var fileName = Path.GetFileName(InputFile);

                var dotIndex = fileName.IndexOf('.');

                ProblemName = dotIndex >= 0 ? fileName.Substring(0, dotIndex) : fileName;
            }
        }



        /// <summary>
        /// Both collections are assigned through their setters, so Resources and Jobs are not null
        /// after construction unless a caller later assigns null. The other fields keep their
        /// defaults, such as zero numbers, a null InputFile and default(DateTime).
        /// </summary>
        public Input()
        {
            Resources = new ObservableCollection<Resource>();

            Jobs = new ObservableCollection<Job>();
        }
    }
}
