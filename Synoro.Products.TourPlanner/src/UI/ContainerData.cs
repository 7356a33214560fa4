/*
 * Holds the state kept alongside a workbook: the optimizer wrapper, data files, run window,
 * settings, objectives and two custom task panes. Each pane hosts a WPF control in an ElementHost
 * inside a WinForms UserControl, registered with the add-in for the active Excel window. The
 * constructor builds both panes, then stores the settings and default objectives, and finally
 * clears IsDirty. Resizing either pane leads into one shared minimum-size check.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms.Integration;
using Synoro.Products.Common;
using Synoro.Products.Common.Optimizer;
using Synoro.Products.Common.UI;
using Synoro.Products.TourPlanner.MapVisualization.UI;
using Synoro.Products.TourPlanner.Model;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Process=System.Diagnostics.Process;
using UserControl=System.Windows.Forms.UserControl;

namespace Synoro.Products.TourPlanner.UI
{
	public partial class ContainerData
	{
		public Workbook Workbook;
		public Optimizer.OptimizerWrapper OptWrapper;
		public DataFiles Files;


		public RunWindow RunWindow;

		public UserControl VisUserCtrlHost { get; set; }
		public ElementHost VisHost { get; private set; }
		public MapCtrl MapView { get; private set; }
		public CustomTaskPane VisualizationPanel { get; private set; }
		public bool TBVisualizationVisibility { get; set; }
	
		public UserControl DistUserCtrlHost { get; set; }
		public ElementHost DistHost { get; private set; }
		public bool TBDistancesVisibility { get; set; }
		public DistanceMatrixCtrl DistancesCtrl { get; set; }
		public CustomTaskPane DistancesPanel { get; private set; }
		public ObjectivesContainer Objectives;


		public PlannerSettings Settings { get; set; }

		public bool IsDirty { get; set; }

		/// <summary>
		/// Both panes are created here, so the add-in's Globals and its active window must already
		/// exist before a ContainerData is constructed.
		/// </summary>
		public ContainerData(PlannerSettings settings)
		{
			CreateVisualizationPane();
			CreateDistancesPane();
			this.Settings = settings;
			UpdateObjectives();
			this.IsDirty = false;
		}

		~ContainerData()
		{
		
		}

		public void CreateVisualizationPane()
		{
			// The map reads the GIS settings where SettingsWindow writes them.
			MapView = new MapCtrl(true, "Tour Planner");
			VisHost = new ElementHost { Dock = System.Windows.Forms.DockStyle.Fill };
			VisUserCtrlHost = new UserControl();
			VisUserCtrlHost.Controls.Add(VisHost);
			VisHost.Child = MapView;
            // The pane is registered for whichever Excel window is active at this moment, not for
            // the workbook as a whole.
            VisualizationPanel = Globals.ThisAddIn.CustomTaskPanes.Add(VisUserCtrlHost,
													Properties.Resources.TPRibbon_Label_TBTPVisualize, Globals.ThisAddIn.Application.ActiveWindow);
			VisualizationPanel.Control.SizeChanged += OnVisualizationPanelSizeChanged;

            VisualizationPanel.DockPositionChanged += VisualizationPanel_DockPositionChanged;
        }

        void VisualizationPanel_DockPositionChanged(object sender, EventArgs e)
        {
        }

        public void CreateDistancesPane()
		{
			DistancesCtrl = new DistanceMatrixCtrl();
			DistHost = new ElementHost { Dock = System.Windows.Forms.DockStyle.Fill };
			DistUserCtrlHost = new UserControl();
			DistUserCtrlHost.Controls.Add(DistHost);
			DistHost.Child = DistancesCtrl;
            DistancesPanel = Globals.ThisAddIn.CustomTaskPanes.Add(DistUserCtrlHost,
													Properties.Resources.TPRibbon_Label_TBTPDistances, Globals.ThisAddIn.Application.ActiveWindow);
			DistancesPanel.Control.SizeChanged += OnDistancesPanelSizeChanged;
            DistancesPanel.DockPositionChanged += DistancesPanel_DockPositionChanged;
		}

        void DistancesPanel_DockPositionChanged(object sender, EventArgs e)
        {
        }

		private void OnVisualizationPanelSizeChanged(object sender, EventArgs e)
		{
			CheckPanelSize(VisualizationPanel);
		}

		private void OnDistancesPanelSizeChanged(object sender, EventArgs e)
		{
			CheckPanelSize(DistancesPanel);
		}

		/// <summary>
		/// Enforces a minimum size of 1000 by 800 only when the host executable's product major
		/// version is 14 or lower. For example, a pane 900 wide under version 14 is widened to
		/// 1000, while under version 15 it is left as it is. Any exception, whether from reading
		/// the process module or from setting a dimension, is silently ignored.
		/// </summary>
		private void CheckPanelSize(CustomTaskPane pane)
		{
			try
			{
				var version = FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName);
				if (version.ProductMajorPart > 14)
					return;
				if (pane.Height < 800) pane.Height = 800;
				if (pane.Width < 1000) pane.Width = 1000;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the container rather than clearing it, so code holding the old Objectives
		/// instance keeps the previous list. The four objectives all start with equal importance
		/// 1.0 and are named by their template key.
		/// </summary>
		internal void UpdateObjectives()
		{
			Objectives = new ObjectivesContainer();
			Objectives.Items.Add(new ObjectiveItem { Importance = 1.0, ObjectiveName = TemplateKeys.Objectives_UsedTransporters.ToString() });
			Objectives.Items.Add(new ObjectiveItem { Importance = 1.0, ObjectiveName = TemplateKeys.Objectives_TransportationTime.ToString() });
			Objectives.Items.Add(new ObjectiveItem { Importance = 1.0, ObjectiveName = TemplateKeys.Objectives_StandingTime.ToString() });
			Objectives.Items.Add(new ObjectiveItem { Importance = 1.0, ObjectiveName = TemplateKeys.Objectives_Duration.ToString() });

		}

	}
}
