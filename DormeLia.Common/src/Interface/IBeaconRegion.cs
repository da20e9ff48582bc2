/*
 * Declares a beacon region: UUID, optional major/minor, position and distance, a username and an
 * optional questionnaire id.
 */
namespace DormeLia.Common.Interface
{
    public interface IBeaconRegion
    {
        int Id { get; set; }

        string Uuid { get; set; }

        int? Major { get; set; }

        int? Minor { get; set; }

        double? Longitude { get; set; }

        double? Latitude { get; set; }

        double? Distance { get; set; }

        string Username { get; set; }

        int? QuestionnaireId { get; set; }

    }
}
