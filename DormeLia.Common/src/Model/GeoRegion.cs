/*
 * SQLite row describing a geographic region by identifier, optional coordinates, accuracy,
 * distance and questionnaire link.
 */
using DormeLia.Common.Interface;
using SQLite;

namespace DormeLia.Common.Model
{
    public class GeoRegion: IGeoRegion
    { 

        /// <summary>
        /// Id has no AutoIncrement, so callers must supply it.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Identifier { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public double? DesiredAccuracy { get; set; }
        public string Description { get; set; }
        public string Username { get; set; }
        public double? Distance { get; set; }
        public int? QuestionnaireId { get; set; }
    }
}
