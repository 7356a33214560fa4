/*
 * Keeps one shared set of visualization state: the input, a reference date, display toggles, flags
 * for whether precedence or operations are present, and a map from each assignment to its job
 * shape.
 */
using Synoro.OptimizationSuite.Visualization.Views;
using System;
using System.Collections.Generic;

namespace Synoro.OptimizationSuite.Visualization
{
    public class Globals
    {        
        /// <summary>
        /// Created at type initialization; the private constructor allows no other instance.
        /// </summary>
        public static Globals Instance = new Globals();
        public const string DateFormatString = "dd/MM/yyyy HH:mm:ss";
        private Globals()
        {
            this.Reset();
        }

        public void Reset()
        {
            // Reset leaves ShowPrecedence, ShowOperations, Input and ReferenceDate unchanged.
            this.JobUIRepresentation = new Dictionary<Data.Assignment, JobShape>();
            this.ContainsPrecedence = false;
            this.ContainsOperations = false;
        }

        public bool ShowPrecedence 
        {
            get;
            set;
        }

        public bool ShowOperations
        {
            get;
            set;
        }

        public Dictionary<Data.Assignment, JobShape> JobUIRepresentation
        {
            get;
            // Only Reset replaces the dictionary, so it is never null.
            private set;
        }

        public Data.Input Input 
        {
            get;
            set;
        }

        public bool ContainsPrecedence
        {
            get;
            set;
        }

        public bool ContainsOperations
        {
            get;
            set;
        }

        public DateTime ReferenceDate
        {
            get;
            set;
        }
    }
}
