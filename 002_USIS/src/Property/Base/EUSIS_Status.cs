/*
 * Lists the device states a reply can report.
 */
namespace USIS.Property.Base
{
	public enum EUSIS_Status { Ok, Busy, Alert, Idle, NA } ;
}
