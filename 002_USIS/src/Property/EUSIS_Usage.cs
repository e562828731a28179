/*
 * Enumerates six usage categories, named in lower case.
 */
namespace USIS.Property
{
	public enum EUSIS_Usage { connexion, acquisition, device, factory, monitoring, light_source } ;
}
