/*
 * Kinds of process status element, from process down to image.
 */
namespace MilaVio.Observation.Process.Status
{
	public enum EProcessStatusType
	{
		Process ,
		Step ,
		Order,
		Basket,
		Image
	}
}
