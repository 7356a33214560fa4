using System.Linq;
using Synoro.OptimizationSuite.Visualization.Util;

namespace Synoro.OptimizationSuite.Visualization.Data
{
	/// <summary>
	/// Resource load in the time interval
	/// </summary>
	public class Workload : AObject
	{
		private Resource				mResource;
		private SplayTree<double, double>	mUsage = new SplayTree<double, double>();		// date : load amount

		public Resource Resource
		{
			get { return mResource; }
			set { mResource = value; OnPropertyChanged("Resource"); }
		}

		public SplayTree<double, double> Usage
		{
			get { return mUsage; }
			set { mUsage = value.Clone(); }
		}

		//------------

		public void Rebuild()
		{
			this.Clear();

			foreach (Assignment a in this.Resource.Assignments) {
				if (a.Job == null)
					continue;
					
				this.Add(a.Job.StartingDate, a.Duration, a.Amount);
			}

			this.UpdateMaxWorkload();
		}

		/// <summary>
		/// Add load into the queue
		/// </summary>
		/// <param name="start">Start date of job</param>
		/// <param name="duration">Duration of job</param>
		/// <param name="amount">Amount of resource</param>
		public void Add(double start, double duration, double amount)
		{
			// Load at each key holds until the next key. E.g. {0:0, 2:5, 5:0} plus Add(4,3,1)
			// gives {0:0, 2:5, 4:6, 5:1, 7:0}.
			double		preload = 0;
			double		startDate = 0, startload = 0;
			double		end = start + duration;

			bool startPoint = false;
			foreach (var entry in this.Usage)
			{
				if (entry.Key < start)
				{
					// preload tracks the old load in effect, so the new end key restores it.
					preload = entry.Value;
				}
				else if (entry.Key >= start && entry.Key < end)
				{
					if (entry.Key > start && !startPoint)
					{
						startDate = start;
						startload = preload + amount;
						preload = entry.Value;
						startPoint = true;
					}
					else
					{
						preload = entry.Value;
					}
				
					entry.Value += amount;
				}
				else if (entry.Key >= end)
				{
					if (!startPoint)
					{
						startDate = start;
						startload = amount + preload;
					}

					// Insert and stop at once, so enumeration never continues over a changed tree.
					if (this.Usage.ContainsKey(end))
						break;
					this.Usage[end] = preload;
					break;
				}
			}

			// Zero means no start key was needed, or start is 0, whose key already got the amount.
			if (startDate > 0)
			{
				this.Usage[startDate] = startload;
			}

			// handle case for the end date if not already added and bigger then max date
			if (this.Usage.Max().Key < start)
			{
				this.Usage[start] = amount;
				this.Usage[end] = 0;
			}
			else if (this.Usage.Max().Key < end)						// append at the end
			{
				this.Usage[end] = 0;
			}
		}

		//------------

		private void Clear()
		{
			this.mUsage = new SplayTree<double, double>();		// ... and release the memmory,
			// Baseline key so every later date has a load to inherit.
			this.Usage[0] = 0;
		}

		private void UpdateMaxWorkload()
		{
			double maxWorkload = 0;

			foreach (var res in this.Usage) {
				if (res.Value > maxWorkload)
					maxWorkload = res.Value;
			}

			this.Resource.MaxWorkload = maxWorkload;
		}
	}
}
