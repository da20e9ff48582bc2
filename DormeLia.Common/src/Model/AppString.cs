/*
 * SQLite row for a localized string. AppId is the auto-incremented key, so the same Id may repeat
 * across languages.
 */
using DormeLia.Common.Interface;
using SQLite;

namespace DormeLia.Common.Model
{
    public class AppString: IAppString
    {
        [PrimaryKey, AutoIncrement]
        public int AppId { get; set; }
        public string Id { get; set; }
        public string Language { get; set; }
        public string Text { get; set; }
    }
}
