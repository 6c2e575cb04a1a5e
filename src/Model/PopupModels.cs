namespace TorbeRo.Model
{
    // The list pages hand a pick back through these; "" means nothing chosen.
    public class CategoryPopupModel
    {
        public static string selectedCategoryID = "";
        public static string selectedCategoryName = "";
    }

    public class DivisionPopupModel
    {
        public static string selectedDivisionID = "";
        public static string selectedDivisionName = "";
    }

    public class TownshipPopupModel
    {
        public static string selectedTownshipID = "";
        public static string selectedTownshipName = "";
    }
}
