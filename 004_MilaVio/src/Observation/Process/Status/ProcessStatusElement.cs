using System.Xml;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process.Status
{
	/// <summary>
	/// Node in a status tree; Compare ignores children, and Duplicate copies them only when
	/// include_children is true.
	/// </summary>
	public interface ProcessStatusElement
	{
		// type de l'élément, qui défini 
		ProcessStatusType ElementType { get; set; }
		// valeur liée à l'élément, variable selon le type
		// Process = procces type (ERallazoProcessType) 
		// Image = observation id
		object ElementId { get; set; }
		// est ce un élément concert, ou juste un groupement  ?
		bool IsLeaf { get; }
		// calcul/récupère une valeur représentative de l'état de l'élément
		RallazoStatus GetStatus( );
		// reset de l'état pour le forcer à se recalculer  la prochaine fois
		void ResetStatus( );
		// comparaison sur le type et l'id, mais pas sur les enfants
		bool Compare( ProcessStatusElement element );
		// Fonction de copie, avec les membres enfants en option
		ProcessStatusElement Duplicate( bool include_children );
		// Xml read/write
		bool WriteXml( XmlNode node );
		bool ReadXml( XmlNode node );
	}
}
