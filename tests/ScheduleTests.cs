/*
 * Checks the visualization data structures in two ways. A SplayTree is compared with
 * SortedDictionary as a reference under random inserts and removals. A Resource's
 * FinalizeArrangement is checked as it gives each assignment a row Y and builds the Workload usage
 * steps. AddJob links one Job and its Assignment into both the job's and the resource's lists
 * before FinalizeArrangement is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synoro.OptimizationSuite.Visualization.Data;
using Synoro.OptimizationSuite.Visualization.Util;
using Xunit;

namespace Synoro.Tests
{
    public class ScheduleTests
    {
        [Fact]
        public void SplayTree_MatchesSortedReferenceOverInsertsAndRemovals()
        {
            // A fixed seed makes the 300 steps the same on every run; keys fall in 0 to 49, so
            // overwrites are frequent, and a present key is removed one time in three.
            var rnd = new Random(5);
            var tree = new SplayTree<int, int>();
            var other = new SplayTree<int, int>();
            var reference = new SortedDictionary<int, int>();

            for (int step = 0; step < 300; step++)
            {
                int key = rnd.Next(50);
                if (reference.ContainsKey(key) && rnd.Next(3) == 0)
                {
                    tree.Remove(key);
                    reference.Remove(key);
                }
                else
                {
                    tree[key] = step;
                    reference[key] = step;
                }
                // A second tree of the same type works in between.
                other[rnd.Next(1000)] = step;

                // Probes range from -5 to 54, past both ends of the key range, so BeforeOrEqual
                // and After must also return null when no key lies below or above.
                int probe = rnd.Next(-5, 55);
                Assert.Equal(reference.ContainsKey(probe), tree.ContainsKey(probe));
                Assert.Equal(reference.Keys.Where(k => k <= probe).Select(k => (int?)k).LastOrDefault(), tree.BeforeOrEqual(probe)?.Key);
                Assert.Equal(reference.Keys.Where(k => k > probe).Select(k => (int?)k).FirstOrDefault(), tree.After(probe)?.Key);
                Assert.Equal(reference.Count, tree.Count);
            }

            Assert.Equal(reference.Select(x => x.Key + ":" + x.Value), tree.Select(x => x.Key + ":" + x.Value));
            Assert.Equal(reference.Keys.Min(), tree.Min().Key);
            Assert.Equal(reference.Keys.Max(), tree.Max().Key);
            // Key 500 never went in, so both calls must throw; Assert.Throws demands exactly
            // Exception, not a subtype.
            Assert.Throws<Exception>(() => tree.Remove(500));
            Assert.Throws<Exception>(() => tree.At(500));
        }

        private static Assignment AddJob(Resource resource, double start, double duration, double amount)
        {
            var job = new Job() { ID = "J" + start, StartingDate = start, Duration = duration };
            var a = new Assignment() { Job = job, Resource = resource, Amount = amount, Duration = duration };
            job.Assignments.Add(a);
            resource.Assignments.Add(a);
            return a;
        }

        [Fact]
        public void FinalizeArrangement_StacksOverlappingJobsAndKeepsSeparateOnesOnOneRow()
        {
            var resource = new Resource() { ID = "M1", Capacity = 1 };
            var a = AddJob(resource, 0, 10, 1);
            var b = AddJob(resource, 5, 10, 1);
            var c = AddJob(resource, 20, 10, 1);
            var d = AddJob(resource, 15, 5, 2);

            // a covers 0 to 10 and b covers 5 to 15, so they overlap and b goes to row 1; d starts
            // at 15 as b ends and c starts at 20, so both fit on row 0, giving MaxHeight 2 and a
            // span from 0 to 30.
            resource.FinalizeArrangement(true);

            Assert.Equal(0, a.Y);
            Assert.Equal(1, b.Y);
            Assert.Equal(0, c.Y);
            Assert.Equal(0, d.Y);
            Assert.Equal(2, resource.MaxHeight);
            Assert.Equal(0, resource.EarliestStarted);
            Assert.Equal(30, resource.LastFinished);

            var flat = new Resource() { Capacity = 1 };
            AddJob(flat, 0, 10, 1);
            var f = AddJob(flat, 5, 10, 1);
            // With false no stacking happens: the overlapping f stays on row 0.
            flat.FinalizeArrangement(false);
            Assert.Equal(0, f.Y);
            Assert.Equal(1, flat.MaxHeight);
        }

        [Fact]
        public void Workload_SumsOverlappingLoadsOverTime()
        {
            var resource = new Resource() { Capacity = 3 };
            AddJob(resource, 10, 5, 2);
            AddJob(resource, 12, 6, 1);
            AddJob(resource, 11, 2, 1);
            AddJob(resource, 30, 5, 1);

            resource.FinalizeArrangement(true);

            // Load is 2 from 10, then 3 at 11 and 4 at 12; it drops to 3 at 13 (the 11 to 13 job
            // ends), 1 at 15 and 0 at 18, then is 1 over 30 to 35. The peak of 4 exceeds Capacity
            // 3.
            Assert.Equal(new[] { "0:0", "10:2", "11:3", "12:4", "13:3", "15:1", "18:0", "30:1", "35:0" },
                resource.Workload.Usage.Select(x => x.Key + ":" + x.Value));
            Assert.Equal(4, resource.MaxWorkload);
        }
    }
}
