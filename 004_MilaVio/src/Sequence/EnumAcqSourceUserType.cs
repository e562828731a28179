/*
 * Acquisition source kinds shown to the user: free, disk or observation.
 */
namespace MilaVio.Sequence
{
	public enum EnumAcqSourceUserType
	{
		Free, Disk, Observation
	}
}
