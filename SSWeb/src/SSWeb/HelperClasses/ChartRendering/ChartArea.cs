/*
 * Area chart that only passes the 3D flag on to ChartBase.
 */
using System;
using Nevron.Chart;
using Nevron.GraphicsCore;

namespace SSWeb.HelperClasses.ChartRendering
{
	public class ChartArea : ChartBase
	{
		public ChartArea(Boolean is3D) : base(is3D) { }
	}
}
