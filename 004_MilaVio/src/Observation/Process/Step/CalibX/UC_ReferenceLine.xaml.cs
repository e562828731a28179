/*
 * Event argument types for reference rows: LineIdEventArgs carries a row ID and its
 * UC_ReferencePoint, and LineValuesEventArgs carries a row ID and its LineIdentifierElem values.
 */
using System;

namespace MilaVio.Observation.Process.Step.CalibX
{
	#region EventRange
	public class LineIdEventArgs : EventArgs
	{
		public int ID { get; set; }
		public UC_ReferencePoint UC { get; set; }

		public LineIdEventArgs(int p_id, UC_ReferencePoint p_uc)
		{
			ID = p_id; UC = p_uc;
		}
	}

	public class LineValuesEventArgs : EventArgs
	{
		public int ID { get; set; }
		public LineIdentifierElem VALUE { get; set; }

		public LineValuesEventArgs(int p_id, LineIdentifierElem p_values)
		{
			ID = p_id; VALUE = p_values;
		}
	}
	#endregion
}
