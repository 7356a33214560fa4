/*
 * Carries transporters together with a reference date; the constructor creates an empty list so
 * Transporters starts non-null.
 */
using System;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    public class ResultData
    {
        public List<Transporter> Transporters { get; set; }
        public DateTime ReferenceDate { get; set; }

        public ResultData()
        {
            Transporters = new List<Transporter>();
        }
        
    }
}
