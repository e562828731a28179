#region Using

using System.Collections.Generic;

#endregion Using

namespace MilaVio.Img
{
    /// <summary>
    /// Définition d'un ou plusieurs groupes de profils utilisée pour rassembler différent profil superposés
    /// </summary>
    public class ProfilGroupDefinition
    {
        #region Attributes

        /// <summary>
        /// -1 is the default before a group is assigned.
        /// </summary>
        public int GroupId = -1;

        /// <summary>
        /// Ids of the profiles drawn overlaid in this group.
        /// </summary>
        public List<int> ProfilIds = new List<int>();
        public string Label = "";

        #endregion Attributes

    }
}
