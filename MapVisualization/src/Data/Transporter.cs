/*
 * A vehicle with an id, a weight, its tours and a list of pauses as DateTime arrays; Tours starts
 * empty and Pauses starts null.
 */
using System;
using System.Collections.Generic;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
  public class Transporter : IFilterItem
  {
    public string Id { get; set; }

    public List<Tour> Tours { get; set; }

    public int Weight { get; set; }

    public List<DateTime[]> Pauses { get; set; }

    public Transporter()
    {
      Tours = new List<Tour>();
    }
  }
}
