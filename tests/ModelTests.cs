/*
 * Builds tour-planning inputs in code and checks how the model judges and changes plans: loads and
 * capacity, time windows, pauses, overnight tours, splitting, and the Can... checks that moves
 * between tours rely on. Input fills an InputData with transporters, one location per
 * distance-matrix row and the test's shipments, then calls Initialize. Tours lays shipments into
 * tours of one transporter and updates the plan. The optimiser program also runs as a separate
 * process on JSON files in fresh temp folders, and solving units are built by type name through
 * reflection. Shipment times are given as hours from Day.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Synoro.Core;
using Synoro.Products.Globalization;
using Synoro.Products.TourPlanner.Model;
using Synoro.Products.TourPlanner.Model.Input;
using Synoro.Products.TourPlanner.Model.Output;
using Synoro.Products.TourPlanner.Optimizer;
using Synoro.Util;
using Xunit;
using InputData = Synoro.Products.TourPlanner.Model.Input.InputData;

namespace Synoro.Tests
{
    /// <summary>
    /// The tour-planning model (Synoro.Products.TourPlanner.Model) and the optimiser program TourPlannerOptimizer.exe.
    /// Transporters drive 36 km/h, i.e. 10 m/s, so 36000 in the distance matrix is one hour.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Shipment windows are set as hours from this day; negative hours reach into the day
        /// before.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 15);

        /// <summary>
        /// Runs the optimiser executable that sits beside the test assembly. Standard error is read
        /// asynchronously while standard output is read to its end, so neither redirected pipe can
        /// fill up and stall the child. The returned text is all of standard output followed by all
        /// of standard error, not interleaved, and ExitCode is read only after WaitForExit.
        /// </summary>
        private static string Optimizer(string args, out int exitCode)
        {
            var p = new Process
            {
                StartInfo =
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TourPlannerOptimizer.exe"),
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            p.Start();
            var error = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd() + error.Result;
            p.WaitForExit();
            exitCode = p.ExitCode;
            return output;
        }

        private static string TempFile(string name)
        {
            // A fresh directory per call, so output files written next to the input cannot meet
            // those of another test.
            string dir = Path.Combine(Path.GetTempPath(), "synoro-model-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Depot L0 and locations L1.. with the given distances; a day from 06:00 to 20:00.
        /// </summary>
        private static InputData Input(OvernightConfiguration overnight, int[][] distances, int[] capacities, Action<InputData> addShipments)
        {
            // DayStart and DayEnd carry only the time of day, 06:00 to 20:00, which is the working
            // day these plans use.
            var input = new InputData
            {
                DepotName = "L0",
                DayStart = new DateTime(1899, 12, 30, 6, 0, 0),
                DayEnd = new DateTime(1899, 12, 30, 20, 0, 0),
                MaxTourDuration = 36000,
                IsOvernightAllowed = overnight,
                DistanceMatrix = distances,
                ImportanceDuration = 1,
                ImportanceStandingTime = 1,
                ImportanceTransportationTime = 1,
                ImportanceUsedTransporters = 1
            };
            // Transporter i is named Ti and recorded as row i + 1 of the Transporters table, the
            // kind of table and row that IsValid names on an error.
            for (int i = 0; i < capacities.Length; i++)
                input.AddTransporter("T" + i, "", capacities[i], 36, "Transporters", i + 1);
            // Location i is named Li, so matrix row i belongs to Li, and L0, the depot name,
            // belongs to row 0; Capacity_LoadFollowsDeliveriesAndPickups checks these indices.
            for (int i = 0; i < distances.Length; i++)
                input.AddLocation("L" + i, "L" + i, "Locations", i + 1);
            addShipments(input);
            // Runs once every transporter, location and shipment is in, after addShipments, which
            // may also change settings such as MaxTourDuration or DepotTime.
            InputData.Initialize(input);
            return input;
        }

        private static readonly int[][] OneHourApart =
        {
            new[] { 0, 36000, 36000 }, new[] { 36000, 0, 36000 }, new[] { 36000, 36000, 0 }
        };

        /// <summary>
        /// A solution of one transporter whose single tour serves the shipments in the given order.
        /// </summary>
        private static Solution OneTour(InputData input, params Shipment[] order)
        {
            return Tours(input, order);
        }

        /// <summary>
        /// A solution of one transporter that drives the given tours one after another.
        /// </summary>
        private static Solution Tours(InputData input, params Shipment[][] tours)
        {
            // One transporter assignment and no tours yet. InsertTour with -1 appends a tour
            // started by the first shipment of each group, and InsertAssignment with -1 appends
            // the rest to tour t in the given order.
            var s = new Solution(input, 1);
            var ta = s.GetMutableTransporterAssignment(0);
            for (int t = 0; t < tours.Length; t++)
            {
                ta.InsertTour(s.NewTour(tours[t][0], ta, tours[t][0].Amount), -1);
                foreach (var shipment in tours[t].Skip(1))
                    ta.InsertAssignment(shipment, shipment.Amount, t, -1);
            }
            // Brings the plan's derived values, such as Invalidity, up to date once all stops are
            // in.
            s.Update();
            return s;
        }

        /// <summary>
        /// Distances of 30 minutes between all of n locations.
        /// </summary>
        private static int[][] HalfHourApart(int n)
        {
            // 18000 is half an hour on the class summary's scale: 18000 m at 10 m/s is 1800 s.
            return Enumerable.Range(0, n).Select(a => Enumerable.Range(0, n).Select(b => a == b ? 0 : 18000).ToArray()).ToArray();
        }

        private static string ExampleInput()
        {
            // Walks up from the output directory through every parent until example-input.json
            // turns up, so the test finds it however deep the build output lies.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string file = Path.Combine(dir.FullName, "example-input.json");
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException("example-input.json");
        }

        [Fact]
        public void Program_PlansTheExampleInput_AllShipmentsPlannedAndValid()
        {
            string input = TempFile("input.json");
            File.Copy(ExampleInput(), input);
            string outputFile = Path.Combine(Path.GetDirectoryName(input), "output.json");

            // -i names the input file and --output where the plan is written; every run in this
            // class also passes -t 1.
            string console = Optimizer("-i \"" + input + "\" --output \"" + outputFile + "\" -t 1", out int exitCode);

            Assert.True(exitCode == 0, console);
            Assert.Contains("Optimization finished", console);
            Output output = Output.Deserialize(outputFile);
            Assert.Equal(0, output.Invalidity);
            Assert.Empty(output.Violations);
            // Sums each shipment's amount over all its assignments, so a shipment split over
            // several tours counts once and in full. The result must match the input's amounts key
            // for key, so no shipment can be missing or over-planned.
            var planned = output.TransporterAssignments.SelectMany(ta => ta.MutableTours).SelectMany(t => t.MutableAssignments)
                .GroupBy(a => a.Shipment.ID).ToDictionary(g => g.Key, g => g.Sum(a => a.Amount));
            Assert.Equal(output.Input.Shipments.ToDictionary(s => s.ID, s => s.Amount), planned);
        }

        [Fact]
        public void Program_HwId_PrintsTheHardwareIdBehindItsPrefix()
        {
            // "Hardware ID: " with its trailing space is 13 characters, so Substring(13) leaves
            // the id, which must be 16 upper-case hex digits.
            string console = Optimizer("--hwId", out int exitCode);
            Assert.StartsWith("Hardware ID: ", console);
            Assert.Matches("^[0-9A-F]{16}$", console.Substring(13).Trim());
        }

        [Fact]
        public void Program_ObservePauses_AddsAPauseToALongLeg()
        {
            // 4.6 hours of driving exceed the 4.5 hours allowed without a 45 minute pause.
            var input = Input(OvernightConfiguration.NotAllowed, new[] { new[] { 0, 165600 }, new[] { 165600, 0 } }, new[] { 8 },
                i => i.AddShipment("X", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1));
            string inputFile = TempFile("input.json");
            input.SerializeData(inputFile);

            // The same input is planned with --observePauses and then without it, and the two
            // output files differ by the option in their names. Arrivals are measured from the
            // tour's start, so the departure time drops out: 16560 s of driving, plus 2700 s (45
            // minutes) when pauses are observed.
            var arrivals = new List<TimeSpan>();
            foreach (string option in new[] { " --observePauses", "" })
            {
                string outputFile = inputFile + option.Trim() + ".out.json";
                string console = Optimizer("-i \"" + inputFile + "\" --output \"" + outputFile + "\" -t 1" + option, out int exitCode);
                Assert.True(exitCode == 0, console);
                Output output = Output.Deserialize(outputFile);
                Assert.Equal(0, output.Invalidity);
                var tour = output.TransporterAssignments.SelectMany(ta => ta.MutableTours).Single();
                arrivals.Add(tour.MutableAssignments[0].DeliveryArrivalDate - tour.TourStartDate);
            }
            Assert.Equal(TimeSpan.FromSeconds(16560 + 2700), arrivals[0]);
            Assert.Equal(TimeSpan.FromSeconds(16560), arrivals[1]);
        }

        [Fact]
        public void Capacity_LoadFollowsDeliveriesAndPickups()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 }, i =>
            {
                // D delivers 8 and P picks up 8, marked by its fourth argument being true, on a
                // transporter for 8.
                i.AddShipment("D", "L1", 8, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("P", "L2", 8, true, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
            });
            // The matrix has three rows, so L0 to L2 get indices 0 to 2 in the order they were
            // added.
            Assert.Equal(new[] { 0, 1, 2 }, input.Locations.Select(l => l.Index));

            // Delivering 8 first makes room for the pickup of 8.
            Solution s = OneTour(input, input.Shipments[0], input.Shipments[1]);
            // Update(true, true) returns the violations it finds; with the delivery first, the
            // load runs 8, then 0, then 8, never above the capacity of 8.
            Assert.Empty(s.Update(true, true));
            Assert.True(s.IsValid());

            // Picking up first puts 16 on a transporter for 8.
            s = OneTour(input, input.Shipments[1], input.Shipments[0]);
            Assert.Contains(ViolationType.AmountCapacity, s.Update(true, true).Select(v => v.Type));
            Assert.False(s.IsValid());
        }

        [Fact]
        public void TimeWindow_AStopReachedTooLateIsUnplannable()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 }, i =>
            {
                // A may be served from 08:00 to 08:12 (8.2 hours) and B from 08:00 to 09:30, and
                // every leg takes one hour.
                i.AddShipment("A", "L1", 1, false, false, Day.AddHours(8), Day.AddHours(8.2), "Shipments", 1);
                i.AddShipment("B", "L2", 1, false, false, Day.AddHours(8), Day.AddHours(9.5), "Shipments", 2);
            });

            // B first: A is reached at 09:00, after its window closed at 08:12.
            var types = OneTour(input, input.Shipments[1], input.Shipments[0]).Update(true, true).Select(v => v.Type).ToList();
            Assert.Contains(ViolationType.Unplannable, types);
            Assert.DoesNotContain(ViolationType.AmountCapacity, types);

            // A stop that starts before the previous one has ended is not reported as a capacity fault.
            var s = OneTour(input, input.Shipments[1], input.Shipments[0]);
            // Index 1 is A, the second stop of the tour that serves B first.
            var b = s.GetMutableTransporterAssignment(0).MutableTours[0].MutableAssignments[1];
            b.DeliveryStartDate = b.DeliveryStartDate.AddMinutes(-30);
            Assert.DoesNotContain(ViolationType.AmountCapacity, s.Update(true, true).Select(v => v.Type));

            // The model's own start plan serves A first and is valid.
            s = new Solution(input);
            // new Solution(input) builds the model's own start plan, unlike the empty
            // Solution(input, 1).
            Assert.True(s.IsValid());
            Assert.Equal(new[] { "A", "B" }, s.TransporterAssignments[0].Tours[0].Assignments.Select(a => a.Shipment.ID));
        }

        [Fact]
        public void Overnight_ATourOverTwoDaysIsAViolationOnlyWhenNotAllowed()
        {
            // Eight hours each way do not fit into one working day.
            int[][] far = { new[] { 0, 288000 }, new[] { 288000, 0 } };
            // 288000 is eight hours, so the round trip takes 16 hours against the 14 of a 06:00 to
            // 20:00 day; Overnight must be reported only under NotAllowed.
            foreach (var overnight in new[] { OvernightConfiguration.NotAllowed, OvernightConfiguration.Allowed })
            {
                var input = Input(overnight, far, new[] { 8 },
                    i => i.AddShipment("F", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1));
                var types = new Solution(input).Update(true, true).Select(v => v.Type);
                Assert.Equal(overnight == OvernightConfiguration.NotAllowed, types.Contains(ViolationType.Overnight));
            }
        }

        [Fact]
        public void Splittable_AShipmentLargerThanAnyTransporterIsSplit()
        {
            // Capacities 10 and 8 both stay below 14, so the splittable shipment cannot ride in
            // one tour. The start plan must spread it over several tours that add up to 14, none
            // above its transporter's capacity.
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 10, 8 },
                i => i.AddShipment("S", "L1", 14, false, true, Day.AddHours(6), Day.AddHours(20), "Shipments", 1));

            var s = new Solution(input);

            Assert.True(s.IsValid());
            var parts = s.TransporterAssignments.SelectMany(ta => ta.Tours)
                .Select(t => new { t.Transporter.Capacity, Amount = t.Assignments.Sum(a => a.Amount) }).ToList();
            Assert.True(parts.Count > 1);
            Assert.Equal(14, parts.Sum(p => p.Amount));
            Assert.All(parts, p => Assert.True(p.Amount <= p.Capacity));
        }

        [Fact]
        public void GetOutput_MergedPartsOfASplitShipmentKeepTheirLoad()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 20 }, i =>
            {
                i.AddShipment("D", "L1", 10, false, true, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("P", "L2", 15, true, true, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
            });
            // One tour carries D as parts of 4 and 6 and P as parts of 11 and 4, two parts of each
            // shipment in the same tour.
            var s = new Solution(input, 1);
            var ta = s.GetMutableTransporterAssignment(0);
            ta.InsertTour(s.NewTour(input.Shipments[0], ta, 4), -1);
            ta.InsertAssignment(input.Shipments[0], 6, 0, -1);
            ta.InsertAssignment(input.Shipments[1], 11, 0, -1);
            ta.InsertAssignment(input.Shipments[1], 4, 0, -1);

            // GetOutput merges the parts per shipment: D's 10 is on board at the start, as
            // InitialLoad, and P's 15 at the end, as EndLoad.
            var tour = s.GetOutput().TransporterAssignments[0].MutableTours[0];

            Assert.Equal(new[] { 10, 15 }, tour.MutableAssignments.Select(a => a.Amount));
            Assert.Equal(new[] { 10, 15 }, new[] { tour.InitialLoad, tour.EndLoad });
        }

        [Fact]
        public void OptimizeTour_EachCandidateStartsFromTheLoadAndTimeBeforeIt()
        {
            // Half-hour units: L1, L2 and L3 lie 2, 1 and 3 from the depot; B, A, C takes 9 units.
            int[][] distances =
            {
                new[] { 0, 36000, 18000, 54000 }, new[] { 36000, 0, 18000, 72000 },
                new[] { 18000, 18000, 0, 72000 }, new[] { 54000, 72000, 72000, 0 }
            };
            // In half-hour units the depot lies 2 from L1, 1 from L2 and 3 from L3; L1 to L2 is 1,
            // and L3 to L1 or L2 is 4. The start order A, B, C drives 2 + 1 + 4 + 3 = 10 units,
            // while B, A, C drives 1 + 1 + 4 + 3 = 9, as does its reverse, and no order drives
            // less.
            var input = Input(OvernightConfiguration.NotAllowed, distances, new[] { 8 }, i =>
            {
                i.AddShipment("A", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("B", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
                i.AddShipment("C", "L3", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 3);
            });
            foreach (bool timeCheck in new[] { false, true })
            {
                var ta = OneTour(input, input.Shipments.ToArray()).GetMutableTransporterAssignment(0);
                Assert.True(timeCheck ? ta.OptimizeTour(0) : ta.OptimizeTourWithoutTimeCheck(0));
                // TotalDrivingTime is in seconds, so 9 units of 1800 s. Both optimisers, with and
                // without the time check, must reach it from the same start tour.
                Assert.Equal(9 * 1800, ta.Tours[0].TotalDrivingTime);
            }
        }

        [Fact]
        public void Update_APlanWithoutToursCountsTheMissingAmountAsInvalidity()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 },
                i => i.AddShipment("A", "L1", 3, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1));
            var empty = new Solution(input, 1);
            empty.Update();

            // There are no tours, so A's whole amount of 3 is unplanned and counted as Invalidity.
            Assert.Equal(3, empty.Invalidity);
        }

        [Fact]
        public void CanInsertTour_ChecksTheTourThatFollowsTheGap()
        {
            // T0 must leave by 08:45 and starts with 2.5 hours of driving; the new tour ends at
            // 08:30 after 2.5 hours of driving, with no room for a pause in between.
            int[][] distances = { new[] { 0, 90000, 45000 }, new[] { 90000, 0, 90000 }, new[] { 45000, 90000, 0 } };
            // 90000 is 2.5 hours and 45000 is 1.25 hours. T0's window closes at 11:15 with L1 2.5
            // hours out, hence its tour leaves by 08:45. The new tour to L2 and back runs from
            // 06:00 to 08:30.
            var input = Input(OvernightConfiguration.NotAllowed, distances, new[] { 8 }, i =>
            {
                i.AddShipment("T0", "L1", 1, false, false, Day.AddHours(11).AddMinutes(10), Day.AddHours(11).AddMinutes(15), "Shipments", 1);
                i.AddShipment("N", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
            });
            var ta = OneTour(input, input.Shipments[0]).TransporterAssignments[0];
            var tour = new Tour(input, input.Transporters[0], input.Shipments[1], 1);

            // Put before T0, the new tour makes 5 hours of driving, beyond the 4.5 hours allowed
            // without a 45-minute pause, and the 15 minutes from 08:30 to 08:45 leave no room for
            // one. After T0 it fits, so FirstTourInsertPosition answers 1.
            Assert.False(ta.CanInsertTour(0, tour));
            Assert.True(ta.CanInsertTour(1, tour));
            Assert.Equal(1, ta.FirstTourInsertPosition(tour));
        }

        [Fact]
        public void LastPossibleStart_LeavesRoomForTheDuePause()
        {
            // 2.5 + 2.5 hours of driving to B need a 45 minute pause; B closes at 12:20.
            int[][] distances = { new[] { 0, 90000, 36000 }, new[] { 90000, 0, 90000 }, new[] { 36000, 90000, 0 } };
            var input = Input(OvernightConfiguration.NotAllowed, distances, new[] { 8 }, i =>
            {
                i.AddShipment("A", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("B", "L2", 1, false, false, Day.AddHours(12).AddMinutes(15), Day.AddHours(12).AddMinutes(20), "Shipments", 2);
            });

            Solution s = OneTour(input, input.Shipments[0], input.Shipments[1]);

            Assert.True(s.IsValid());
            // 12:20, less the 45-minute pause and 5 hours of driving, gives 06:35 as the latest
            // start.
            Assert.Equal(Day.AddHours(12).AddMinutes(20 - 45).AddHours(-5), s.TransporterAssignments[0].Tours[0].LastPossibleStart);
        }

        private static SolvingUnit<Solution, InputData> Unit(string name, params object[] args)
        {
            // Solving units are looked up by type name in the optimiser's assembly and built
            // through any constructor, public or not, that matches args.
            Type type = typeof(TourPlannerOptimizer).Assembly.GetType("Synoro.Products.TourPlanner.Optimizer.SolvingUnits." + name);
            return (SolvingUnit<Solution, InputData>)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, args, null);
        }

        [Fact]
        public void Starters_ASplittableShipmentNoTransporterCanCarryDoesNotHang()
        {
            // Both capacities are 0, so no split part of the 5 can ever be loaded. The three
            // start-plan builders run on a task, so a hang fails the test after 20 seconds instead
            // of blocking it.
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 0, 0 },
                i => i.AddShipment("S", "L1", 5, false, true, Day.AddHours(6), Day.AddHours(20), "Shipments", 1));
            var run = System.Threading.Tasks.Task.Run(() =>
            {
                new Solution(input);
                new Solution(input, 2).CreateWideSolution();
                Unit("ClusterStarterUnit", 0.25).Work(new Solution(input, 2));
            });

            Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "a starting plan never ended");
        }

        [Fact]
        public void LastPossibleStart_ATourTooLongForTheLastDayStartsTheDayBefore()
        {
            // C closes at 06:30 on the 15th, so the tour runs on the 14th and must be back by 20:00.
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 }, i =>
            {
                // Day minus 18 hours is 06:00 of the day before, so both windows open then; C
                // closes at 06:30 on Day.
                i.AddShipment("A", "L1", 1, false, false, Day.AddHours(-18), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("C", "L2", 1, false, false, Day.AddHours(-18), Day.AddHours(6.5), "Shipments", 2);
            });

            Solution s = OneTour(input, input.Shipments[0], input.Shipments[1]);

            // Reaching C by 06:30 on Day would mean leaving at 04:30, before the 06:00 start. The
            // tour of three one-hour legs must therefore end by 20:00 the day before and start by
            // 17:00, which is Day minus 7 hours.
            Assert.Equal(Day.AddHours(-7), s.TransporterAssignments[0].Tours[0].LastPossibleStart);
        }

        [Fact]
        public void CanMoveAssignment_ChecksTheTourThatTakesTheShipmentAndTheToursBetween()
        {
            var input = Input(OvernightConfiguration.NotAllowed, HalfHourApart(3), new[] { 8 }, i =>
            {
                i.AddShipment("D8", "L1", 8, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("D1", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
                i.AddShipment("E1", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 3);
                i.AddShipment("P5", "L1", 5, true, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 4);
                i.AddShipment("Q5", "L2", 5, true, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 5);
            });
            var sh = input.Shipments;

            // A tour for 8 that already delivers 8 takes no more, from a later or an earlier tour,
            // and a pickup of 5 added after another pickup of 5 overloads it on the way back.
            Assert.False(Tours(input, new[] { sh[0] }, new[] { sh[1] }).TransporterAssignments[0].CanMoveAssignment(1, 0, 0, 1));
            Assert.False(Tours(input, new[] { sh[2], sh[1] }, new[] { sh[0] }).TransporterAssignments[0].CanMoveAssignment(0, 1, 1, 1));
            // P5 and Q5 are pickups, so the load grows along the tour: 5 plus 5 is 10 on a
            // transporter for 8.
            Assert.False(Tours(input, new[] { sh[3] }, new[] { sh[4] }).TransporterAssignments[0].CanMoveAssignment(1, 0, 0, 1));

            // D (1.5 hours away) moved into the first tour delays B's tour, so C, closing at 10:00,
            // is reached too late.
            int[][] distances = HalfHourApart(5);
            // L4 lies 1.5 hours (54000) from every other place, while the rest stay half an hour
            // apart.
            for (int a = 0; a < 4; a++)
                distances[a][4] = distances[4][a] = 54000;
            input = Input(OvernightConfiguration.NotAllowed, distances, new[] { 8 }, i =>
            {
                i.AddShipment("A", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("B", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
                i.AddShipment("C", "L3", 1, false, false, Day.AddHours(6), Day.AddHours(10), "Shipments", 3);
                i.AddShipment("D", "L4", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 4);
            });
            sh = input.Shipments;
            // The tours are A, then B, then C with D; the plan is valid as built, so only the move
            // can make C late.
            Solution s = Tours(input, new[] { sh[0] }, new[] { sh[1] }, new[] { sh[2], sh[3] });
            Assert.True(s.IsValid());
            // Moving D into A's tour stretches that tour from 1 hour of driving (0.5 + 0.5) to 3.5
            // hours (0.5 + 1.5 + 1.5), which delays the later tours.
            Assert.False(s.TransporterAssignments[0].CanMoveAssignment(2, 1, 0, 1));
        }

        [Fact]
        public void CanSwapAssignments_AnswersTheSameWhicheverTourIsNamedFirst()
        {
            // Tours back to back: after B's tour 4.5 hours of driving are due for a pause, after the
            // first tour one hour. C and W in the second tour need no pause and reach W by 08:15.
            int[][] distances = HalfHourApart(6);
            // L4 lies one hour (36000) from every other place, while the rest stay half an hour
            // apart.
            for (int a = 0; a < 6; a++)
                if (a != 4)
                    distances[a][4] = distances[4][a] = 36000;
            var input = Input(OvernightConfiguration.NotAllowed, distances, new[] { 8 }, i =>
            {
                i.AddShipment("Y0", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("Y", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
                i.AddShipment("W", "L3", 1, false, false, Day.AddHours(6), Day.AddHours(8.25), "Shipments", 3);
                i.AddShipment("B", "L4", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 4);
                i.AddShipment("C", "L5", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 5);
            });
            var sh = input.Shipments;
            // The tours are Y0; Y with W; B; C. The swap trades Y, the first stop of tour 1, with
            // C, the first stop of tour 3, and must give the same answer whichever pair is named
            // first.
            var ta = Tours(input, new[] { sh[0] }, new[] { sh[1], sh[2] }, new[] { sh[3] }, new[] { sh[4] }).TransporterAssignments[0];

            Assert.True(ta.CanSwapAssignments(1, 0, 3, 0));
            Assert.True(ta.CanSwapAssignments(3, 0, 1, 0));
        }

        [Fact]
        public void Limited_ChangingAShortShipmentKeepsTheOvernightsTheLongOneNeeds()
        {
            // L lies 7.5 hours away, too far for one working day of 14 hours there and back.
            int[][] distances = HalfHourApart(4);
            // 270000 is 7.5 hours, so 15 hours there and back exceed the 14-hour day, and L's tour
            // has to run overnight.
            for (int a = 0; a < 3; a++)
                distances[a][3] = distances[3][a] = 270000;
            var input = Input(OvernightConfiguration.Limited, distances, new[] { 8 }, i =>
            {
                // Set inside the callback, so the value is in place before Initialize runs.
                i.MaxTourDuration = 100000;
                i.AddShipment("S", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(68), "Shipments", 1);
                i.AddShipment("S2", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(68), "Shipments", 2);
                i.AddShipment("L", "L3", 1, false, false, Day.AddHours(6), Day.AddHours(44), "Shipments", 3);
                i.AddShipment("S3", "L1", 1, false, false, Day.AddHours(50), Day.AddHours(68), "Shipments", 4);
            });
            var sh = input.Shipments;
            // The tours are S with L, then S3 alone. Replacing S with S2, or moving S to the
            // second tour, leaves L in the first tour, which must keep its overnight allowance.
            var ta = Tours(input, new[] { sh[0], sh[2] }, new[] { sh[3] }).TransporterAssignments[0];
            Assert.True(ta.Tours[0].IsOvernightAllowed);

            Assert.True(ta.CanReplaceAssignment(0, 0, new AssignedShipment(sh[1], Day, Day, Day, 1, 0, 0, 0)));
            Assert.True(ta.CanMoveAssignment(0, 0, 1, 1));
        }

        [Fact]
        public void Insert_APickupAddedToADeliveryTourIsUnloadedAtTheDepot()
        {
            // Half an hour at the depot to load deliveries and to unload pickups. Y's tour must leave
            // by 09:10; the second tour with P ends 09:30, without the unloading 09:00.
            var input = Input(OvernightConfiguration.NotAllowed, HalfHourApart(3), new[] { 8 }, i =>
            {
                i.DepotTime = 1800;
                i.AddShipment("Z", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("D", "L1", 1, false, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 2);
                i.AddShipment("Y", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(10 + 1.0 / 6), "Shipments", 3);
                i.AddShipment("P", "L1", 1, true, false, Day.AddHours(6), Day.AddHours(20), "Shipments", 4);
            });
            var sh = input.Shipments;
            Solution s = Tours(input, new[] { sh[0] }, new[] { sh[1] }, new[] { sh[2], sh[3] });
            Assert.True(s.IsValid());

            // -1 means that no position in tour 1 takes P: the unloading would end D's tour at
            // 09:30, past the 09:10 by which Y's tour must leave.
            Assert.Equal(-1, s.TransporterAssignments[0].FirstAssignmentInsertPosition(1, sh[3], 1));
            Assert.False(s.TransporterAssignments[0].CanMoveAssignment(2, 1, 1, 1));
        }

        [Fact]
        public void SolvingUnits_PermutateAndSwapReorderATour()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 }, i =>
            {
                i.AddShipment("Late", "L1", 1, false, false, Day.AddHours(9), Day.AddHours(20), "Shipments", 1);
                i.AddShipment("Early", "L2", 1, false, false, Day.AddHours(6), Day.AddHours(7.5), "Shipments", 2);
            });

            // Ordering by window start puts Early first, whatever the number of tours.
            Solution s = OneTour(input, input.Shipments[0], input.Shipments[1]);
            // Late (window from 09:00) and Early (06:00 to 07:30) start out in the wrong order;
            // the unit reports a change and puts Early first.
            Assert.True(Unit("PermutateShipmentsByFromToUnit").Work(s));
            Assert.Equal(new[] { "Early", "Late" }, s.TransporterAssignments[0].Tours[0].Assignments.Select(a => a.Shipment.ID));

            // Early is reached too late in second place; its partner is always the other shipment.
            Randomizer.SetGlobalSeed(7);
            var swap = Unit("SwapInvalidShipmentsUnit", false);
            // With Early second, after an hour's drive to Late and another to Early, Early is
            // reached after its window closes at 07:30.
            s = OneTour(input, input.Shipments[0], input.Shipments[1]);
            Assert.True(swap.Work(s));
            Assert.Equal("Early", s.TransporterAssignments[0].Tours[0].Assignments[0].Shipment.ID);
        }

        [Fact]
        public void IsValid_ReportsEmptyLinesAndDuplicateNames()
        {
            var input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 },
                i => i.AddShipment("A", "L1", 1, false, false, Day.AddHours(8), Day.AddHours(9), "Shipments", 1));
            // An empty Shipments line recorded as row 7; IsValid must name that row and a table
            // string ending with | and the Shipments table name.
            input.AddEmptyShipmentsLine(7);
            Assert.False(input.IsValid(new TemplateLocale(), out string table, out int row, out int col, out string message));
            Assert.Equal(7, row);
            Assert.EndsWith("|" + TPTable.Shipments.Name(), table);

            input = Input(OvernightConfiguration.NotAllowed, OneHourApart, new[] { 8 },
                i => i.AddShipment("A", "L1", 1, false, false, Day.AddHours(8), Day.AddHours(9), "Shipments", 1));
            // A second location named L1, recorded as row 9 of Locations, duplicates the first L1.
            input.AddLocation("L1", "elsewhere", "Locations", 9);
            Assert.False(input.IsValid(new TemplateLocale(), out table, out row, out col, out message));
            Assert.Equal(new object[] { "Locations", 9, 1 }, new object[] { table, row, col });
            Assert.Contains("L1", message);
        }
    }
}
