/*
 * Declares a named geographic region with optional centre, desired accuracy and distance, plus
 * description, username and questionnaire id.
 */
namespace DormeLia.Common.Interface
{
    public interface IGeoRegion
    {
        int Id { get; set; }

        string Identifier { get; set; }

        double? Longitude { get; set; }

        double? Latitude { get; set; }

        double? DesiredAccuracy { get; set; }

        string Description { get; set; }

        string Username { get; set; }

        double? Distance { get; set; }

        int? QuestionnaireId { get; set; }
    }
}
