/*
 * Supplies the column titles for the process baskets grid. Each property reads its text from the
 * localized string resources whenever it is accessed.
 */
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Basket
{
    // Column titles of the process baskets grid
    internal class UI_ProcessDefinition
    {
        public string ColumnName { get { return RallazoStrings.UCProcessBaskets_columnName; } }
        public string ColumnFreeType { get { return RallazoStrings.UCProcessBaskets_columnFreeType; } }
        public string ColumnRallazoType { get { return RallazoStrings.UCProcessBaskets_columnRallazoType; } }
        /// <summary>
        /// The Id title is fixed text and, unlike the other titles, is not localized.
        /// </summary>
        public string ColumnId { get { return "Id"; } }
        public string ColumnCalibration { get { return RallazoStrings.UCProcessBaskets_columnCalibration; } }
        public string ColumnDuplicated { get { return RallazoStrings.UCProcessBaskets_columnDuplicated; } }

        public UI_ProcessDefinition() { }
    }
}
