/*
 * A user's saved favorite: its id (Constants.NullI until assigned), its name, its report kind
 * (NotSet by default), and whether it appears on the home page.
 */
namespace SSWeb.HelperClasses
{
    using SSWeb.Client;

    public class UserFavorite {
        public int FavoriteId = Constants.NullI;
        public string Name = "";
        public ReportTypes ReportType = ReportTypes.NotSet;
        public bool AppearsOnHome = false;
        public UserFavorite() {
        }

        public UserFavorite(int favId, string name, ReportTypes repType)
        {
            FavoriteId = favId;
            Name = name;
            ReportType = repType;
        }
    }
}
