/*
 * Declares a general event callback delegate taking a sender and EventArgs.
 */
using System;
using System.Windows;

namespace Synoro.OptimizationSuite.Visualization
{
	public delegate void DGEvent(object o, EventArgs a);
}
