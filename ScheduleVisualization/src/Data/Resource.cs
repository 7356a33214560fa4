/*
 * Holds a resource's assignments and lays them out so that assignments overlapping in time stack
 * vertically without colliding. RearrangeJobs first rebuilds the attached Workload, which writes
 * MaxWorkload back onto this resource. It then refreshes EarliestStarted and LastFinished before
 * assigning each Y. Every setter raises a change notification through OnPropertyChanged.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Synoro.OptimizationSuite.Visualization.Util;

namespace Synoro.OptimizationSuite.Visualization.Data
{
    public class Resource : AObject
	{
		private string				mID;
		private double				mCapacity;                    // in units
		private double				mMaxHeight;                    // in units
		private double				mMaxWorkload;                    // in units
		private ObservableCollection<Assignment>	mAssignments;
		private Workload			mWorkload;
		private double				mEarliestStarted;
		private double				mLastFinished;
		private bool				mIsEnabled;

		public string ID
		{
			get { return mID; }
			set { mID = value; OnPropertyChanged("ID"); }
		}		// ex. "machine #1"

		public double Capacity
		{
			get { return mCapacity; }
			set { mCapacity = value; OnPropertyChanged("Capacity"); }
		}

		public double MaxHeight
		{
			get { return mMaxHeight; }
			set { mMaxHeight = value; OnPropertyChanged("MaxHeight"); }
		}

		public double MaxWorkload
		{
			get { return mMaxWorkload; }
			set { mMaxWorkload = value; OnPropertyChanged("MaxWorkload"); }
		}

		public ObservableCollection<Assignment> Assignments
		{
			get { return mAssignments; }
			set { mAssignments = value; OnPropertyChanged("Assignments"); }
		}

		public Workload Workload
		{
			get { return mWorkload; }
			set { mWorkload = value; OnPropertyChanged("Workload"); }
		}
		
		public double EarliestStarted
		{
			get { return mEarliestStarted; }
			set { mEarliestStarted = value; OnPropertyChanged("EarliestStarted"); }
		}

		public double LastFinished
		{
			get { return mLastFinished; }
			set { mLastFinished = value; OnPropertyChanged("LastFinished"); }
		}

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set { mIsEnabled = value; OnPropertyChanged("IsEnabled"); }
		}

		//------------

		public Resource()
		{
            this.Assignments = new ObservableCollection<Assignment>();
		}

		public void FinalizeArrangement(bool arrangeY = true)
		{
			this.RearrangeJobs(arrangeY);
		}

		internal void RecalculateMinMaxDate()
		{
			// Min and Max throw on an empty sequence, so with no assignments the previous dates
			// are kept.
			if (this.Assignments.Count == 0)
				return;

			this.EarliestStarted = this.Assignments.Min(x => x.Job.StartingDate);
			this.LastFinished = this.Assignments.Max(x => x.CompletionDate);
		}
		
		internal void RearrangeJobs(bool arrangeY = true)
		{			
			this.RebuildWorkload();
			this.RecalculateMinMaxDate();
			
			double curPos = 0, count = 0;
			// Height starts at Capacity and only grows when stacked assignments reach above it.
			this.MaxHeight = this.Capacity;

			// The loop counts each assignment as placed once through IsArranged, so every flag
			// must be cleared first.
			foreach (Assignment _a in this.Assignments)
				_a.IsArranged = false;

			// Each pass sweeps forward along time, taking the earliest unplaced assignment
			// starting at or after curPos, with the larger Amount first on ties. It then jumps
			// curPos to that assignment's completion. When nothing remains ahead, curPos resets to
			// 0 and a new pass starts.
			while (count < this.Assignments.Count) {
				Assignment next =
					this.Assignments.Where(x => !x.IsArranged && x.Job.StartingDate >= curPos).OrderBy(x => x.Job.StartingDate).
					ThenByDescending(x => x.Amount).FirstOrDefault();
					
				if (next != null) {
					double			startPos = next.Job.StartingDate, endPos = next.CompletionDate;
					// Already placed assignments that overlap [startPos, endPos): starting inside
					// it, ending inside it, or covering it.
					var				cur = this.Assignments.Where(x => x.IsArranged &&
								(x.Job.StartingDate >= startPos && x.Job.StartingDate < endPos
								||
								x.CompletionDate > startPos && x.CompletionDate <= endPos
								||
								x.Job.StartingDate <= startPos && x.CompletionDate >= endPos));
								
					double maxY = 0;
					
					foreach (Assignment _a in cur) {
						// Y lands on top of the highest overlapping block; blocks at Y 0 with
						// amount 2 and at Y 2 with amount 3 give Y 5. With arrangeY false, Y stays
						// 0.
						maxY = arrangeY ? Math.Max(maxY, _a.Y + _a.Amount) : 0;
					}

					next.Y = maxY;
					this.MaxHeight = Math.Max(this.MaxHeight, next.Y + next.Amount);
					next.IsArranged = true;
					count++;
					curPos = next.CompletionDate;
				}
				else {
					curPos = 0;
				}
			}
		}
		
		internal void RebuildWorkload()
		{
			// The Workload is created on first use and linked back to this resource.
			if (this.Workload == null)
				this.Workload = new Workload { Resource = this };

			this.Workload.Rebuild();
		}
	}
}
