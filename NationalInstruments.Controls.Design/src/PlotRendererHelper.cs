using NationalInstruments.Controls.Rendering;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace NationalInstruments.Controls.Design
{
	// This can be a trickier way of doing this then just
	// using XSD derives.  The problem that this attempts to
	// solve is for the get path we can return different
	// types of renderers according to instanceof checks.
	// Unfortunately, for the set path, as we copy off 
	// various properties from the now descriptor, the instanceof checks
	// no longer work.  We thus need an obvious hook to 
	// create things using type checking.
	internal static class PlotRendererHelper
	{
		/// <summary>
		/// Returns a group holding a line renderer followed by a point renderer, so the plot draws
		/// lines and then marks each point on top.
		/// </summary>
		public static PlotRendererGroup CreateLinesAndPointsRenderer()
		{
			var rg = new PlotRendererGroup();
			rg.PlotRenderers.Add(CreateLineRenderer());
			rg.PlotRenderers.Add(CreatePointRenderer());
			return rg;
		}

		/// <summary>
		/// Each factory returns a fresh renderer with its own brush, so callers can change one
		/// default without affecting another.
		/// </summary>
		public static LinePlotRenderer CreateLineRenderer()
		{
			return new LinePlotRenderer()
			{
				Stroke = new SolidColorBrush(Colors.Green)
			};
		}

		public static PointPlotRenderer CreatePointRenderer()
		{
			return new PointPlotRenderer()
			{
				Fill = new SolidColorBrush(Colors.Green)
			};
		}

		public static BarPlotRenderer CreateBarRenderer()
		{
			return new BarPlotRenderer()
			{
				Fill = new SolidColorBrush(Colors.Green)
			};
		}

		public static AreaPlotRenderer CreateAreaRenderer()
		{
			return new AreaPlotRenderer()
			{
				Fill = new SolidColorBrush(Colors.Green)
			};
		}
	}
}
