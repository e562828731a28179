/*
 * Observation view contract with shared commons, context setting with optional data, and refresh.
 */
namespace MilaVio.Observation.Common
{
	public interface IUiObsCommons
	{
		UcCommons Commons { get; set; }
		void SetContext( UiContext_Observation UiContext, object data = null );
		void Refresh( );

	}

}
