/*
 * Builds a schedule chart for a tour. Assigning Tour walks its segments in order and turns
 * driving, handling, waiting, pause and overnight periods into jobs, each with one assignment on a
 * single resource and timed in seconds after the tour's starting date. Transporter pauses are
 * consumed in list order through a cursor shared by all these steps, and driving or idle time that
 * crosses the tour's day end is split around overnight blocks. Days in the tour span that got no
 * overnight entry receive one at the end. The finished input and a category-to-color map are then
 * loaded into ScheduleCtrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Synoro.OptimizationSuite.Visualization;
using Synoro.OptimizationSuite.Visualization.Data;
using Synoro.Products.Common.UI;
using Synoro.Products.TourPlanner.MapVisualization.Data;

namespace Synoro.Products.TourPlanner.MapVisualization.UI 
{
    /// <summary>
    /// Interaction logic for TourDetailsDlg.xaml
    /// </summary>
    public partial class TourDetailsDlg : synoroWindow
    {
        private Tour mTour;
        /// <summary>
        /// Assigning a tour rebuilds the schedule at once; assigning null returns early and leaves
        /// the chart as it was.
        /// </summary>
        public Tour Tour 
        {
            get { return mTour; }
            set
            {
                mTour = value;
                UpdateSchedule();
            }
        }

        /// <summary>
        /// Each category has one color, used both for its jobs and for the category map passed to
        /// the schedule control.
        /// </summary>
        readonly System.Windows.Media.Color DrivingColor = System.Windows.Media.Colors.Aqua;
        readonly System.Windows.Media.Color ReturnDrivingColor = System.Windows.Media.Colors.LightBlue;
        readonly System.Windows.Media.Color HandlingTimeColor = System.Windows.Media.Colors.DarkOrange;
        readonly System.Windows.Media.Color OvernightColor = System.Windows.Media.Colors.DarkBlue;
        readonly System.Windows.Media.Color PauseColor = System.Windows.Media.Colors.DarkRed;
        readonly System.Windows.Media.Color WaitingTimeColor = System.Windows.Media.Colors.LightYellow;

        public TourDetailsDlg()
        {
            InitializeComponent();
            // The dialog is its own DataContext, so XAML bindings resolve against its properties.
            DataContext = this;
        }

        private void UpdateSchedule()
        {
            if (Tour == null)
                return;

            // pauseIndex and currentPause form a cursor into Transporter.Pauses that every later
            // step advances. Each pause is a two-element array of start and end, and currentPause
            // becomes null once the list is exhausted.
            var pauseIndex = 0;
            var pauses = Tour.Transporter.Pauses;
            DateTime[] currentPause = (pauses != null && pauses.Count > 0) ? pauses[0] : null;
            // Skips pauses that begin before the tour starts. Pauses are read in list order, so
            // they must be sorted by start.
            while (pauses != null && pauseIndex < pauses.Count && pauses[pauseIndex][0] < Tour.StartingDate)
            {
                pauseIndex++;
                currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
            }


            var input = new Input();

            // Every job below is assigned to this single enabled resource with capacity 1.0.
            var res = new Resource { Capacity = 1.0, IsEnabled = true };
            input.Resources.Add(res);




            // Only the time of day of DayStart and DayEnd is used, so the same working window
            // applies to every calendar day.
            var dayEnd = Tour.DayEnd.TimeOfDay;
            var dayStart = Tour.DayStart.TimeOfDay;
            var overnightDays = new List<DateTime>(); // Workaround for if there is waiting time at the start and overnight time will be added as well at this day

            var lastSegmentEnd = 0.0; // End in relative seconds starting at the tour start
            for (int i = 0; i < Tour.Segments.Count; i++)
            {
                var segment = Tour.Segments[i];
                // An initial handling block at offset 0 is drawn only when the tour starts before
                // its first segment departs. The cursor then moves past it by HandlingTimeInSec.
                if(i == 0 && Tour.HandlingTimeInSec > 0 && Tour.StartingDate < segment.StartingDate)
                {
                    AddHandlingTime(input, res, segment, 0.0);
                    lastSegmentEnd = Tour.HandlingTimeInSec;
                }
                
                // rest is the absolute time at which the previous activity ended; it feeds the
                // waiting tooltips below.
                var rest = Tour.StartingDate.AddSeconds(lastSegmentEnd);
                

                // An end exactly at day end moves to the next day's start, so the gap before the
                // next departure is measured from that morning. Example: with 08:00 to 18:00 days,
                // an end at 18:00 on day 1 becomes 08:00 on day 2.
                if (rest.TimeOfDay == dayEnd)
                {
                    rest = rest.Date.AddDays(1).Add(dayStart);
                    lastSegmentEnd = (rest - Tour.StartingDate).TotalSeconds;
                }
                // The label falls back to the tour's start or end location name when a segment has
                // no From or To.
                var id = string.Format("{0} -> {1}", segment.From == null ? Tour.StartLocationName : segment.From, segment.To == null ? Tour.EndLocationName : segment.To);
                double segmentStart, segmentEnd;
                // Segment times become seconds after Tour.StartingDate, the unit every job in the
                // input uses.
                segmentStart = (segment.StartingDate - Tour.StartingDate).TotalSeconds;
                segmentEnd = (segment.ArrivalDate - Tour.StartingDate).TotalSeconds;

                // A gap between the previous end and this departure becomes waiting time, or a
                // pause when the current pause ends exactly at the departure.
                if (segmentStart > lastSegmentEnd)
                {
                    var drivingStart = segmentStart;
                    var waitingStart = lastSegmentEnd;
                    var startingDate = segment.StartingDate;
                    var zeroDurationPause = currentPause != null && currentPause[1] == startingDate;

                    // A departure exactly at day start is treated as leaving at the previous day's
                    // end, so the waiting block ends there and does not run through the night.
                    // Example: an 08:00 departure on day 3 becomes 18:00 on day 2 when day end is
                    // 18:00.
                    if (startingDate.TimeOfDay == dayStart)
                    {
                        startingDate = startingDate.Date.AddDays(-1).Add(dayEnd);
                        drivingStart = (startingDate - Tour.StartingDate).TotalSeconds;
                    }
                    // With overnight allowed, each day between rest and the departure gets waiting
                    // (or the pause) up to its day end plus an overnight block. The next waiting
                    // then starts at the following day's start. drivingStart is saved in pauseEnd
                    // and restored because the loop reuses it as the day-end boundary.
                    if (Tour.OvernightAllowed && startingDate.Date > rest.Date)
                    {
                        var curDay = rest.Date;
                        while (startingDate.Date > curDay)
                        {
                            var pauseEnd = drivingStart;
                            drivingStart = ((curDay.Add(dayEnd)) - Tour.StartingDate).TotalSeconds;
                            if (zeroDurationPause)
                                AddPause(input, res, waitingStart, drivingStart, currentPause[0], currentPause[1]);
                            else
                                AddWaitingTime(input, res, waitingStart, drivingStart, rest, startingDate);
                            AddOvernight(input, res, curDay.Add(dayEnd), curDay.AddDays(1).Add(dayStart));
                            overnightDays.Add(curDay.Date);
                            drivingStart = pauseEnd;
                            waitingStart = (curDay.AddDays(1).Add(dayStart) - Tour.StartingDate).TotalSeconds;
                            curDay = curDay.AddDays(1);
                        }
                    }

                    // The final part of the gap is either the matching pause, which is drawn and
                    // consumed from the cursor, or waiting time.
                    if (zeroDurationPause)
                    {
                        AddPause(input, res, waitingStart, drivingStart, currentPause[0], currentPause[1]);
                        pauseIndex++;
                        currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
                    }
                    else
                    {
                        AddWaitingTime(input, res, waitingStart, drivingStart, rest, startingDate);
                    }
                }

                // lastSegmentEnd takes the full arrival offset here, before segmentEnd is cut into
                // per-day pieces below.
                lastSegmentEnd = segmentEnd;
                var curDate = segment.StartingDate.Date;
                // A drive that arrives on a later calendar day is cut at each day end. Pauses that
                // start before that day end split the drive, then an overnight block is added and
                // driving resumes at the next day's start.
                if (Tour.OvernightAllowed && segment.ArrivalDate.Date > segment.StartingDate.Date)
                {
                    double actualSegmentEnd;
                    while (true)
                    {
                        // sSegmentEnd keeps the real arrival offset while segmentEnd temporarily
                        // marks this day's end.
                        var sSegmentEnd = segmentEnd;
                        segmentEnd = (curDate.Add(dayEnd) - Tour.StartingDate).TotalSeconds;
                        while (currentPause != null && currentPause[0] < curDate.Add(dayEnd))
                        {
                            double actualPauseEnd;
                            // A pause that began before this day's start is drawn from the day
                            // start instead.
                            if (curDate.Add(dayStart) >= currentPause[0])
                                actualPauseEnd = (curDate.Add(dayStart) - Tour.StartingDate).TotalSeconds;
                            else
                                actualPauseEnd = (currentPause[0] - Tour.StartingDate).TotalSeconds;
                            actualSegmentEnd = actualPauseEnd;

                            AddDrivingJob(input, res, i == (Tour.Segments.Count - 1), segmentStart, actualSegmentEnd, segment, id);
                            // A pause that runs into a later day is drawn only up to this day end.
                            // The break then leaves it current so the next day continues it;
                            // otherwise the cursor advances.
                            var pauseEnd = currentPause[0].Date == currentPause[1].Date ? currentPause[1] : curDate.Add(dayEnd);
                            segmentStart = (pauseEnd - Tour.StartingDate).TotalSeconds;
                            AddPause(input, res, actualPauseEnd, segmentStart, currentPause[0], currentPause[1]);
                            if (pauseEnd != currentPause[1])
                                break;
                            pauseIndex++;
                            currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
                        }

                        // Skips a zero-length driving piece when a pause reached exactly to the
                        // day end.
                        if (segmentStart != segmentEnd)
                            AddDrivingJob(input, res, i == (Tour.Segments.Count - 1), segmentStart, segmentEnd, segment, id);

                        AddOvernight(input, res, curDate.Add(dayEnd), curDate.AddDays(1).Add(dayStart));
                        overnightDays.Add(curDate.Date);
                        segmentEnd = sSegmentEnd;
                        segmentStart = (curDate.AddDays(1).Add(dayStart) - Tour.StartingDate).TotalSeconds;

                        curDate = curDate.AddDays(1);
                        // Ends once the current day has reached the arrival date; the steps after
                        // the loop draw the remaining piece.
                        if (segment.ArrivalDate.Date <= curDate)
                            break;
                    }
                }

                // Pauses that start before arrival split the remaining drive. With overnight
                // allowed, a pause that began before this day's start is clipped to the day start.
                while (currentPause != null && currentPause[0] < segment.ArrivalDate)
                {
                    var actualEnd = ((currentPause[0] - Tour.StartingDate).TotalSeconds);
                    if (Tour.OvernightAllowed && curDate.Add(dayStart) >= currentPause[0])
                        actualEnd = (curDate.Add(dayStart) - Tour.StartingDate).TotalSeconds;
                    AddDrivingJob(input, res, i == (Tour.Segments.Count - 1), segmentStart, actualEnd, segment, id);

                    segmentStart = ((currentPause[1] - Tour.StartingDate).TotalSeconds);
                    AddPause(input, res, actualEnd, segmentStart, currentPause[0], currentPause[1]);
                    pauseIndex++;
                    currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
                }

                // Whatever remains after the last pause is drawn as driving; nothing is drawn when
                // segmentStart has reached segmentEnd.
                if (segmentStart < segmentEnd)
                    AddDrivingJob(input, res, i == (Tour.Segments.Count - 1), segmentStart, segmentEnd, segment, id);

                // Set when handling is drawn inside the overnight branch, so the general handling
                // step below skips it.
                var handlingTimeDone = false;

                if (Tour.OvernightAllowed)
                {
                    // Handling and overnight after arrival apply to every segment except the last,
                    // which qualifies only when the tour has at least one pickup shipment.
                    if (i != (Tour.Segments.Count - 1) || Tour.Shipments.Count(x => x.Type == ShipmentType.Pickup) != 0)
                    {

                        var startTime = segment.ArrivalDate.TimeOfDay;
                        var stopTime = segment.ArrivalDate.AddSeconds(Tour.HandlingTimeInSec).TimeOfDay;
                        var curDay = segment.ArrivalDate.Date;

                        if (i != Tour.Segments.Count - 1)
                        {
                            // A next departure with an earlier time of day than this arrival means
                            // an overnight stop follows here.
                            if (Tour.Segments[i + 1].StartingDate.TimeOfDay < startTime)
                            {
                                // Handling is drawn at arrival only if it finishes by day end. The
                                // stopTime minus startTime check rejects handling that wraps past
                                // midnight. Example: with an 18:00 day end and 3600 s of handling,
                                // a 17:00 arrival fits but a 17:30 arrival does not.
                                if (Tour.HandlingTimeInSec > 0 && stopTime <= dayEnd && (stopTime - startTime).TotalSeconds >= Tour.HandlingTimeInSec)
                                {
                                    handlingTimeDone = true;
                                    AddHandlingTime(input, res, segment, segmentEnd);
                                    // If the previous end differs from this arrival, the gap is
                                    // filled with the pause that ends at the arrival time,
                                    // otherwise with waiting until day end.
                                    if (lastSegmentEnd != segmentEnd)
                                    {
                                        if (currentPause != null && currentPause[1] == Tour.StartingDate.AddSeconds(segmentEnd))
                                        {
                                            var pauseEnd = (rest.Date + Tour.DayEnd.TimeOfDay - Tour.StartingDate).TotalSeconds;
                                            AddPause(input, res, lastSegmentEnd, pauseEnd, currentPause[0], currentPause[1]);
                                            pauseIndex++;
                                            currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
                                        }
                                        else
                                        {
                                            AddWaitingTime(input, res, lastSegmentEnd);
                                        }
                                    }
                                    lastSegmentEnd = segmentEnd + Tour.HandlingTimeInSec;

                                }
                                else
                                {

                                    // Otherwise handling is deferred: segmentEnd moves to the next
                                    // day's start, where the general step below draws the handling
                                    // block.
                                    segmentEnd = (curDay.AddDays(1).Add(dayStart) - Tour.StartingDate).TotalSeconds;
                                }
                                AddOvernight(input, res, curDay.Add(dayEnd), curDay.AddDays(1).Add(dayStart));
                                overnightDays.Add(curDay.Date);
                            }
                        }
                        // Special Case: Last 
                        else
                        {
                            // For the last segment, handling that would end at or after day end
                            // adds an overnight and moves handling to the next morning.
                            if (stopTime >= dayEnd)
                            {
                                AddOvernight(input, res, curDay.Add(dayEnd), curDay.AddDays(1).Add(dayStart));
                                segmentEnd = (curDay.AddDays(1).Add(dayStart) - Tour.StartingDate).TotalSeconds;
                                overnightDays.Add(curDay.Date);
                            }
                        }
                    }
                }



                // rest is refreshed to the end of the previous activity before the general
                // handling step.
                rest = Tour.StartingDate.AddSeconds(lastSegmentEnd);
                // Draws handling at segmentEnd unless it was already drawn above. This applies to
                // every segment but the last, and to the last only when pickups exist.
                // lastSegmentEnd then points past the handling block.
                if (!handlingTimeDone && Tour.HandlingTimeInSec > 0)
                {
                    if (i != Tour.Segments.Count - 1 || Tour.Shipments.Count(x => x.Type == ShipmentType.Pickup) != 0)
                    {
                        AddHandlingTime(input, res, segment, segmentEnd);
                        if (lastSegmentEnd != segmentEnd)
                        {
                            // A pause starting exactly at rest replaces the waiting block; it runs
                            // to that day's end and is consumed from the cursor.
                            if (currentPause != null && currentPause[0] == rest)
                            {
                                var pauseEnd = (rest.Date + Tour.DayEnd.TimeOfDay - Tour.StartingDate).TotalSeconds;
                                AddPause(input, res, lastSegmentEnd, pauseEnd, currentPause[0], currentPause[1]);
                                pauseIndex++;
                                currentPause = ((pauseIndex >= pauses.Count) ? null : pauses[pauseIndex]);
                            }
                            else
                            {
                                
                                AddWaitingTime(input, res, lastSegmentEnd);
                            }
                        }
                        lastSegmentEnd = segmentEnd + Tour.HandlingTimeInSec;

                    }
                }
            }

            // Overnight days without any work
            if (Tour.StartingDate.Date != Tour.CompletionDate.Date)
            {
                // Visits each calendar day from the start date up to, but not including, the
                // completion date. Each day not yet recorded in overnightDays gets an overnight
                // block. Example: a Monday start with a Wednesday completion checks Monday and
                // Tuesday.
                for (var day = Tour.StartingDate.Date ; day != Tour.CompletionDate.Date; day = day.AddDays(1))
                {
                    if (!overnightDays.Contains(day))
                    {
                        AddOvernight(input, res, day.Add(dayEnd), day.AddDays(1).Add(dayStart));
                    }
                }
            }
            // Runs once every assignment has been added to the resource.
            res.FinalizeArrangement(false);

            var categoryColors = new Dictionary<string, System.Windows.Media.Color>();
            categoryColors["Driving"] = DrivingColor;
            categoryColors["Returning"] = ReturnDrivingColor;
            categoryColors["Handling"] = HandlingTimeColor;
            categoryColors["Overnight"] = OvernightColor;
            if (pauses != null) // Only show the pause category if there are pauses
                categoryColors["Pause"] = PauseColor;
            categoryColors["Waiting"] = WaitingTimeColor;

            // Tour.StartingDate is the reference point for all relative offsets in the input.
            ScheduleCtrl.Load(input, categoryColors, Tour.StartingDate);
        }
        
        /// <summary>
        /// Adds one driving piece from start to end, in seconds after the tour start, labelled with
        /// id. The tooltip lists the whole segment's departure, arrival and shipments, so split
        /// pieces of one segment share the same text. Pieces of the last segment are recolored and
        /// filed under Returning, with the depot-return text added.
        /// </summary>
        private void AddDrivingJob(Input input, Resource res, bool lastTourJob, double start, double end, TourSegment ass, string id)
        {
            var job = new Job
            {
                ID = id,
                StartingDate = start,
                Duration = end - start,
                ParentJob = "Driving",
                Color = DrivingColor,
                IsColorSet = true,
                IsEnabled = true
            };

            var asg = new Assignment
            {
                Amount = 1.0,
                Duration = job.Duration,
                Job = job,
                Resource = res,
                VisGap = 1
            };
            var returnString = lastTourJob ? Properties.Resources.TourDetailsDlg_DepotReturn_String : "";
            var tooltip = string.Format(Properties.Resources.TourDetailsDlg_DrivingTimeTemplate_String, id, returnString, ass.StartingDate, ass.ArrivalDate);
            foreach (var shipment in ass.Shipments)
            {
                tooltip += string.Format(Properties.Resources.TourDetailsDlg_ShipmentTemplate_String, shipment.Type == ShipmentType.Delivery ? Properties.Resources.TourDetailsDlg_Column_Delivery : Properties.Resources.TourDetailsDlg_Column_Pickup, shipment.Id, shipment.Amount);
            }

            asg.ToolTip = tooltip;
            if (lastTourJob)
            {
                job.Color = ReturnDrivingColor;
                job.ParentJob = "Returning";
            }

            res.Assignments.Add(asg);
            job.Assignments.Add(asg);
            input.Jobs.Add(job);
        }
        /// <summary>
        /// Converts absolute start and end to offsets from the tour start before adding the block;
        /// unlike the other helpers, it takes dates rather than offsets.
        /// </summary>
        private void AddOvernight(Input input, Resource res, DateTime start, DateTime end)
        {
            var startTime = (start - Tour.StartingDate).TotalSeconds;
            var endTime = (end - Tour.StartingDate).TotalSeconds;
            var job = new Job
            {
                ID = Properties.Resources.TourDetailsDlg_OvernightTime_String,
                StartingDate = startTime,
                Duration = endTime - startTime,
                ParentJob = "Overnight",
                Color = OvernightColor,
                IsColorSet = true,
                IsEnabled = true
            };

            var asg = new Assignment
            {
                Amount = 1.0,
                Duration = job.Duration,
                Job = job,
                Resource = res,
                VisGap = 1
            };
            asg.ToolTip = string.Format(Properties.Resources.TourDetailsDlg_OvernightTemplate_String, start, end);
            res.Assignments.Add(asg);
            job.Assignments.Add(asg);
            input.Jobs.Add(job);
        }

        /// <summary>
        /// A pause covering exactly one night, from day end to the next day's start, is drawn as an
        /// overnight instead. Otherwise relStart and relEnd place the block, and start and end only
        /// fill the tooltip.
        /// </summary>
        private void AddPause(Input input, Resource res, double relStart, double relEnd, DateTime start, DateTime end)
        {
            if ((start.TimeOfDay == Tour.DayEnd.TimeOfDay) &&
                (end.TimeOfDay == Tour.DayStart.TimeOfDay) &&
                start.Date.AddDays(1) == end.Date)
            {
                AddOvernight(input, res, start, end);
                return;
            }
            
            var job = new Job
            {
                ID = Properties.Resources.TourDetailsDlg_PauseTime_String,
                StartingDate = relStart,
                Duration = relEnd-relStart,
                ParentJob = "Pause",
                Color = PauseColor,
                IsColorSet = true,
                IsEnabled = true
            };

            var asg = new Assignment
            {
                Amount = 1.0,
                Duration = job.Duration,
                Job = job,
                Resource = res,
                VisGap = 1
            };
            asg.ToolTip = string.Format(Properties.Resources.TourDetailsDlg_PauseTemplate_String, start, end);
            res.Assignments.Add(asg);
            job.Assignments.Add(asg);
            input.Jobs.Add(job);
        }
        /// <summary>
        /// The block is placed by the relative offsets; start and end are used only in the tooltip.
        /// </summary>
        private void AddWaitingTime(Input input, Resource res, double relStart, double relEnd, DateTime start, DateTime end)
        {
            var job = new Job
            {
                ID = Properties.Resources.TourDetailsDlg_WaitingTime_String,
                StartingDate = relStart,
                Duration = relEnd-relStart,
                ParentJob = "Waiting",
                Color = WaitingTimeColor,
                IsColorSet = true,
                IsEnabled = true
            };

            var asg = new Assignment
            {
                Amount = 1.0,
                Duration = job.Duration,
                Job = job,
                Resource = res,
                VisGap = 1
            };
            asg.ToolTip = string.Format(Properties.Resources.TourDetailsDlg_WaitingTimeTemplate_String, start, end);
            res.Assignments.Add(asg);
            job.Assignments.Add(asg);
            input.Jobs.Add(job);
        }

        /// <summary>
        /// Adds waiting from relStart until the day end of that same calendar day. Example: with a
        /// 06:00 tour start and an 18:00 day end, relStart 3600 gives 07:00 to 18:00.
        /// </summary>
        private void AddWaitingTime(Input input, Resource res, double relStart)
        {
            var start = Tour.StartingDate.AddSeconds(relStart);
            var end = start.Date + Tour.DayEnd.TimeOfDay;
            var relDayEnd = (end - Tour.StartingDate).TotalSeconds;

            AddWaitingTime(input, res, relStart, relDayEnd, start, end);
        }
        /// <summary>
        /// Adds a handling block of fixed length HandlingTimeInSec that starts at the given offset.
        /// The tooltip shows its absolute start and end.
        /// </summary>
        private void AddHandlingTime(Input input, Resource res, TourSegment seg, double startingDate)
        {
            var job = new Job
            {
                ID = Properties.Resources.TourDetailsDlg_HandlingTime_String,
                StartingDate = startingDate,
                Duration = Tour.HandlingTimeInSec,
                ParentJob = "Handling",
                Color = HandlingTimeColor,
                IsColorSet = true,
                IsEnabled = true
            };

            var asg = new Assignment
            {
                Amount = 1.0,
                Duration = job.Duration,
                Job = job,
                Resource = res,
                VisGap = 1
            };
            asg.ToolTip = string.Format(Properties.Resources.TourDetailsDlg_HandlingTimeTemplate_String, Tour.StartingDate.AddSeconds(startingDate), Tour.StartingDate.AddSeconds(startingDate).AddSeconds(Tour.HandlingTimeInSec));
            res.Assignments.Add(asg);
            job.Assignments.Add(asg);
            input.Jobs.Add(job);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DialogResult is set to true before closing, so a ShowDialog caller can tell this button
        /// apart from the plain close.
        /// </summary>
        private void BCloseHighlight_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
