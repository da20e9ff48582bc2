/*
 * SQLite row describing a beacon region by Uuid, Major and Minor, with an optional position,
 * distance and questionnaire link.
 */
using DormeLia.Common.Interface;
using SQLite;

namespace DormeLia.Common.Model
{
    public class BeaconRegion : IBeaconRegion
    {
        /// <summary>
        /// Id has no AutoIncrement, so it must be set before insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Uuid { get; set; }
        public int? Major { get; set; }
        public int? Minor { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public double? Distance { get; set; }
        public string Username { get; set; }
        public int? QuestionnaireId { get; set; }
    }
}
