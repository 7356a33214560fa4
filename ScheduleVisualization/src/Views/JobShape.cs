/*
 * Draws one scheduled assignment as a polygon on a chart, spanning from the job's start to the
 * assignment's completion on the X axis and from Y to Y plus Amount on the Y axis. The constructor
 * registers the shape in the shared Globals map from assignment to shape, colours it, places its
 * bounds, builds its tooltip and precomputes three outlines. When the pointer enters, the handlers
 * use that map to change the other shapes: sibling operations and predecessor or successor jobs
 * are emphasised, and every other shape fades if either display mode is on. Leaving the shape
 * undoes these changes.
 */
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Shapes;
using Synoro.OptimizationSuite.Visualization.Data;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Common;
using Synoro.OptimizationSuite.Visualization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace Synoro.OptimizationSuite.Visualization.Views
{
/*** JobShape ***/
    public class JobShape : ViewportPolygon
    {
        /// <summary>
        /// Format strings for the tooltip, read once per shape from the resource file; the
        /// constructor chooses between them depending on whether the job has a parent.
        /// </summary>
        private string template = Synoro.OptimizationSuite.Visualization.Properties.Resources.JobShape_Tooltip_Template;
        private string templateWithoutStructure = Synoro.OptimizationSuite.Visualization.Properties.Resources.JobShape_Tooltip_WithoutStructure_Template;
        public Assignment ElementData { get; set; }
        /// <summary>
        /// Each shape gets its own brush, so animating Fill opacity in ShowOperationEffect pulses
        /// only this shape and not others of the same job colour.
        /// </summary>
        private Brush mColorBrush;
        private DataRect mRect = DataRect.Empty;
        private static Brush mWhiteBrush = new SolidColorBrush(Colors.White);
        private static NumericAxis mAxis = new NumericAxis();
        
        /* Shape graphics in different forms */
        public enum ShapeForm { Normal, Predecessor, Successor};
        /// <summary>
        /// Point lists built once by InitializedGeometry; SetGeometry swaps which one is assigned
        /// to Points, so changing form allocates nothing.
        /// </summary>
        private PointCollection mNormalGeom;
        private PointCollection mPredGeom;
        private PointCollection mSuccGeom;   

        /**** constructor *****/
        public JobShape(Assignment a)
        {
            ElementData = a;
            // The mouse handlers of other shapes find this one through this map, so every related
            // assignment must have had its own constructor run before the pointer reaches any
            // shape.
            Globals.Instance.JobUIRepresentation[a] = this;

            StrokeThickness = 0;

            // Set color
            mColorBrush = new SolidColorBrush(a.Job.Color);
            Fill = mColorBrush;

            // Set border
            Stroke = System.Windows.Media.Brushes.Black;
            StrokeThickness = 1.0;

            // Sets Bounds from the assignment data before the outline is chosen at the end of the
            // constructor.
            UpdatePosition();

            // Set tooltip for every element
            string str = "";
            // Underscores become spaces in both names so they compare and display consistently.
            // With no parent, levelJobName is empty, Contains("") is true and Substring(0) leaves
            // the name unchanged.
            string levelJobName = a.Job.ParentJob == null ? "" : a.Job.ParentJob.Replace('_', ' ');
            string name = a.Job.ID.Replace('_', ' ');
            // Drops as many leading characters as the parent name has, without checking that the
            // match is at the start. For example, parent "Order_7" and ID "Order_7_Op2" give
            // "Order 7" and " Op2".
            if(name.Contains(levelJobName))
                name = name.Substring(levelJobName.Length);
            if (string.IsNullOrWhiteSpace(a.ToolTip))
            {
                // Job start and completion are stored as second offsets, so the tooltip turns them
                // into dates by adding them to the reference date.
                DateTime currentTime = Globals.Instance.ReferenceDate;
                String formatDate = Globals.DateFormatString;
                // The parent-job template takes the parent name and the trimmed name as separate
                // fields; the flat template takes only the trimmed name, so the argument lists
                // differ by one. Both have an empty slot right after the trimmed name.
                if (a.Job.ParentJob != "")
                    str = String.Format(template, levelJobName, name, "", currentTime.AddSeconds(a.Job.StartingDate).ToString(formatDate),
                                    currentTime.AddSeconds(a.CompletionDate).ToString(formatDate), a.Resource.ID);
                else
                    str = String.Format(templateWithoutStructure, name, "", currentTime.AddSeconds(a.Job.StartingDate).ToString(formatDate),
                                    currentTime.AddSeconds(a.CompletionDate).ToString(formatDate), a.Resource.ID);
                ToolTip = str;
            }
            else
                ToolTip = a.ToolTip;

            /* Event handlers */
            MouseEnter += this.JobShape_MouseEnter;            
            MouseLeave += this.JobShape_MouseLeave;

            /* Initialize set of geometric shapes for every visualization form */
            InitializedGeometry();
            /* Set default for all */
            SetGeometry(ShapeForm.Normal);
        }

        /// <summary>
        /// Only changes which precomputed point list is shown; an unknown form leaves the current
        /// outline in place.
        /// </summary>
        private void SetGeometry(ShapeForm form)
        {
            switch (form)
            {
                case ShapeForm.Normal:
                    Points = mNormalGeom;
                    break;
                case ShapeForm.Predecessor:
                    Points = mPredGeom;
                    break;
                case ShapeForm.Successor:
                    Points = mSuccGeom;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// All three outlines use Job.StartingDate and CompletionDate as their X range and Y to Y
        /// plus Amount as their Y range. For example, with start 10, completion 20, Y 0 and Amount
        /// 4 the normal form is the rectangle (10,0) (20,0) (20,4) (10,4).
        /// </summary>
        private void InitializedGeometry()
        {
            /* Default form of assignments */
            mNormalGeom = new PointCollection();
	    mNormalGeom.Add(new Point(ElementData.Job.StartingDate, ElementData.Y));
            mNormalGeom.Add(new Point(ElementData.CompletionDate, ElementData.Y));
            mNormalGeom.Add(new Point(ElementData.CompletionDate, ElementData.Y + ElementData.Amount));
	    mNormalGeom.Add(new Point(ElementData.Job.StartingDate, ElementData.Y + ElementData.Amount));

            // First half clipped
            mPredGeom = new PointCollection();
            // Triangle pointing right, toward later time. With the numbers above it is (10,0)
            // (20,2) (10,4), the apex at completion and half height. Hovered jobs use this form
            // for their predecessors.
            mPredGeom.Add(new Point(ElementData.Job.StartingDate, ElementData.Y));
            mPredGeom.Add(new Point(ElementData.CompletionDate, ElementData.Y + ElementData.Amount / 2.0));
            mPredGeom.Add(new Point(ElementData.Job.StartingDate, ElementData.Y + ElementData.Amount));

            // Second half clipped
            mSuccGeom = new PointCollection();
            // Triangle pointing left, toward earlier time, such as (10,2) (20,0) (20,4). Hovered
            // jobs use this form for their successors.
            mSuccGeom.Add(new Point(ElementData.Job.StartingDate, ElementData.Y + ElementData.Amount / 2.0));
            mSuccGeom.Add(new Point(ElementData.CompletionDate, ElementData.Y));
            mSuccGeom.Add(new Point(ElementData.CompletionDate, ElementData.Y + ElementData.Amount));
        }

        /* Event handler for mouse leave */
        private void JobShape_MouseLeave(object sender, MouseEventArgs e)
        {
            // Collects the shapes reset below, mirroring the sets built on mouse enter; every
            // shape gets its full opacity back afterwards.
            HashSet<Assignment> visualTemp = new HashSet<Assignment>();

            // Opacity is only faded on enter when one of the modes is on, so it is only restored
            // under the same condition.
            bool showingsEnabled = Globals.Instance.ShowOperations || Globals.Instance.ShowPrecedence;

            /* Use case: Show operations */
            if (Globals.Instance.ShowOperations && !string.IsNullOrEmpty(ElementData.Job.ParentJob))
                foreach (Job j in Globals.Instance.Input.Jobs.Where(x => x.ParentJob == ElementData.Job.ParentJob))
                    foreach (Assignment s in j.Assignments)
                    {
                        visualTemp.Add(s);
                        Globals.Instance.JobUIRepresentation[s].HideOperationEffect();
                    }

            /* Use case: Show job precedences  */
            if (Globals.Instance.ShowPrecedence)
            { 
                // When the operations mode is on, the job's own assignments were pulsed by the
                // sibling loop above and have already been cleared there.
                if (!Globals.Instance.ShowOperations)
                {
                    foreach (Assignment a in ElementData.Job.Assignments)
                    {
                        visualTemp.Add(a);
                        Globals.Instance.JobUIRepresentation[a].HideOperationEffect();
                    }
                }
                // Predecessors and successors get their rectangle back in either mode. Their pulse
                // is only removed when the operations mode is off, the only case in which mouse
                // enter started it.
                if (ElementData.Job.Predecessors.Count > 0)
                    foreach (JobOrder prec in ElementData.Job.Predecessors)
                        foreach(Assignment s in prec.Job.Assignments)
                        {
                            visualTemp.Add(s);
                            Globals.Instance.JobUIRepresentation[s].SetGeometry(ShapeForm.Normal);
                            if (!Globals.Instance.ShowOperations)
                                Globals.Instance.JobUIRepresentation[s].HideOperationEffect();
                        }
                            
                if (ElementData.Job.Successors.Count > 0)
                    foreach (JobOrder succ in ElementData.Job.Successors)
                        foreach(Assignment s in succ.Job.Assignments)
                        {
                            visualTemp.Add(s);
                            Globals.Instance.JobUIRepresentation[s].SetGeometry(ShapeForm.Normal);
                            if (!Globals.Instance.ShowOperations)
                                Globals.Instance.JobUIRepresentation[s].HideOperationEffect();
                        }   
            }

            // Sets full opacity on every registered shape. This clears both the faded and the
            // semirelevant opacity without tracking which shapes received them.
            if (showingsEnabled)
            foreach (Assignment a1 in Globals.Instance.JobUIRepresentation.Keys)
                Globals.Instance.JobUIRepresentation[a1].HideUnrelevantEffect();
        }

        /* Event handler for mouse enter */
        private void JobShape_MouseEnter(object sender, MouseEventArgs e)
        {
            // visualTemp collects sibling operations, and highlightedSet collects the hovered job
            // plus its predecessors and successors. Shapes in neither set are faded at the end.
            bool showingsEnabled = Globals.Instance.ShowOperations || Globals.Instance.ShowPrecedence;
            HashSet<Assignment> visualTemp = new HashSet<Assignment>();

            /* Use case: Show operations in all jobs with same parent job */
            if (Globals.Instance.ShowOperations && !String.IsNullOrEmpty(ElementData.Job.ParentJob))
                foreach (Job j in Globals.Instance.Input.Jobs.Where(x => x.ParentJob == ElementData.Job.ParentJob))
                    foreach (Assignment s in j.Assignments)
                    {
                        // Only runs when the operations mode is on and the job has a parent. It
                        // pulses every assignment of every job sharing that parent, the hovered
                        // job included.
                        visualTemp.Add(s);
                        Globals.Instance.JobUIRepresentation[s].ShowOperationEffect();
                    }
            

            /* Set of visual representatives with highlighted precedence property */
            HashSet<Assignment> highlightedSet = new HashSet<Assignment>();
            
            /* Use case: Show job precedences  */
            if (Globals.Instance.ShowPrecedence)
            { 
                /* Shows all operations related to a jobs' pred. and succ. */
                 if (!Globals.Instance.ShowOperations)
                {
                    /* Show this element */
                    foreach(Assignment a in ElementData.Job.Assignments) { 
                        // With operations mode off, nothing has pulsed the hovered job yet, so it
                        // is pulsed here.
                        highlightedSet.Add(a);                       
                        Globals.Instance.JobUIRepresentation[a].ShowOperationEffect();
                    }
                }
                else
                {
                    /* Must be shown */
                    foreach (Assignment a in ElementData.Job.Assignments)
                    {
                        // These assignments are already pulsing from the sibling loop, or stay
                        // static when there is no parent, but they are still added so they are not
                        // dimmed below.
                        highlightedSet.Add(a);
                    }
                }

                /* Show predecessors */
                if (ElementData.Job.Predecessors.Count > 0)
                    foreach (JobOrder p in ElementData.Job.Predecessors)
                        foreach (Assignment a in p.Job.Assignments)
                        {
                            highlightedSet.Add(a);
                            // A job that is both predecessor and successor ends up with the
                            // successor form, because that loop runs second.
                            Globals.Instance.JobUIRepresentation[a].SetGeometry(ShapeForm.Predecessor);
                            if (!Globals.Instance.ShowOperations)
                                Globals.Instance.JobUIRepresentation[a].ShowOperationEffect();
                        }

                /* Show successors */
                if (ElementData.Job.Successors.Count > 0)
                    foreach (JobOrder p in ElementData.Job.Successors)
                        foreach (Assignment a in p.Job.Assignments)
                        {
                            highlightedSet.Add(a);
                            Globals.Instance.JobUIRepresentation[a].SetGeometry(ShapeForm.Successor);
                            if (!Globals.Instance.ShowOperations)
                                Globals.Instance.JobUIRepresentation[a].ShowOperationEffect();
                        }

                // Siblings that are not part of the precedence chain stop pulsing and get opacity
                // 0.6. As a result, in precedence mode only the hovered job and its neighbours
                // pulse.
                foreach (Assignment a in visualTemp.Except(highlightedSet))
                    Globals.Instance.JobUIRepresentation[a].ShowSemirelevantEffect();               

            }

            // Each registered shape outside both sets drops to opacity 0.2. The hovered job's own
            // shapes are always in one of the sets when a mode is on, so they are never faded.
            if (showingsEnabled)
            foreach (Assignment a in Globals.Instance.JobUIRepresentation.Keys.Except(visualTemp.Union(highlightedSet)))
                Globals.Instance.JobUIRepresentation[a].ShowUnrelevantEffect();
        }

        /* Set low opacity for all shapes which are not related to this one */
        private void ShowUnrelevantEffect()
        {
            // Sets the element's Opacity, which is separate from the Fill brush opacity animated
            // by ShowOperationEffect. WPF combines the two, so a faded shape stays faded even if
            // its brush is pulsing.
            this.Opacity = 0.2;
        }

        private void HideUnrelevantEffect()
        {
            this.Opacity = 1.0;
        }

        /* Set higher opacity for all shapes which are semi-relevant (precedence shapes) */
        private void ShowSemirelevantEffect()
        {
            // Passing null removes any running pulse, so the brush returns to its base opacity
            // before the element opacity is set.
            Fill.BeginAnimation(Brush.OpacityProperty, null);
            Effect = null;
            this.Opacity = 0.6;
        }

        /* Highlight shape with a pulsing fill and a shadow */
        private void ShowOperationEffect()
        {
            // Fill opacity goes from 1 to 0.4 over three seconds and back, repeating until
            // HideOperationEffect or ShowSemirelevantEffect removes it.
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = 1,
                To = 0.4,
                Duration = TimeSpan.FromSeconds(3),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The animation runs on this shape's own brush, created in the constructor.
            Fill.BeginAnimation(Brush.OpacityProperty, animation);
            DropShadowEffect de = new DropShadowEffect();
            de.ShadowDepth = 0;
            de.Color = Colors.Black;
            de.Opacity = 1;
            de.BlurRadius = 10;
            Effect = de;
        }

        /* Remove highlight animation and shadow */
        private void HideOperationEffect()
        {
            // Clears the pulse and the shadow but leaves element Opacity untouched. The caller
            // resets opacity separately through HideUnrelevantEffect.
            Fill.BeginAnimation(Brush.OpacityProperty, null);
            Effect = null;
        }

        public DataRect Bounds
        {
            get { return mRect; }
            set
            {
                // The UI is only refreshed when the rectangle actually changes, so calling
                // UpdatePosition repeatedly with the same data does no extra redraw work.
                if (mRect != value)
                {
                    mRect = value;
                    UpdateUIRepresentation();
                }
            }
        }

        /// <summary>
        /// Recomputes Bounds from the current assignment data; it can be called again after that
        /// data changes.
        /// </summary>
        public void UpdatePosition()
        {
            double minX = ElementData.Job.StartingDate; 
            // The right edge is pulled in by VisGap, unlike the point outlines, which end at
            // CompletionDate. For example, completion 20 with VisGap 1 gives maxX 19.
            double maxX = ElementData.CompletionDate - ElementData.VisGap;
            double minY = ElementData.Y;
            double maxY = ElementData.Y + ElementData.Amount;

            Bounds = new DataRect(new Point(minX, minY), new Point(maxX, maxY));
        }
    }
}
