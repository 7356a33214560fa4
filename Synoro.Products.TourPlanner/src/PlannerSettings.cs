/*
 * Extends the shared planner settings with three tour options, their defaults, copying, the
 * program identifier and the optimizer executable's path.
 */
using System.Windows;

namespace Synoro.Products.TourPlanner {
    public class PlannerSettings : Synoro.Products.Common.AbstractPlannerSettings
    {
        public bool ObservePauses { get; set; }

        public int PointSearchRadius { get; set; }

        public bool FindMinDeviationPoints { get; set; }

        protected override string GetProgramGUID() { return "{9E8A78D5-36AA-4224-A98E-BF89DC9A9C8B}"; }
        /// <summary>
        /// Appends a relative path with backslash separators, so the optimizer is looked for in an
        /// Optimizer folder beside the assembly directory.
        /// </summary>
        public override string GetOptimizerExe() { return GetAssemblyDirectory() + "\\Optimizer\\TourPlannerOptimizer.exe"; }

        protected override void SetDefaults()
        {
            ObservePauses = false;
            PointSearchRadius = 20;
            FindMinDeviationPoints = false;
        }

        public PlannerSettings() { }
        public PlannerSettings(PlannerSettings other) : base(other) {
            // With a null source, the base constructor still gets null, and these three properties
            // are not copied.
            if (other != null) {
                ObservePauses = other.ObservePauses;
                PointSearchRadius = other.PointSearchRadius;
                FindMinDeviationPoints = other.FindMinDeviationPoints;
            }
        }
    }
}
