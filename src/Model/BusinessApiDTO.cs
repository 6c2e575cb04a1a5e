using System.Collections.Generic;

namespace TorbeRo.Model
{
    /// <summary>
    /// A row of the new search API, shown by the lists and the details page. The Is*Visible
    /// values tell the rows which buttons to show.
    /// </summary>
    public class BusinessApiDTO
    {
        const string DefaultLogo = "img_companylogo_holder.png";

        public string Name { get; set; }
        public string Address { get; set; }
        public string Township { get; set; }
        public string State { get; set; }
        public string Phones { get; set; }
        public string Emails { get; set; }
        public string Logo { get; set; }
        public string CatName { get; set; }
        public string BusinessProfile { get; set; }
        public string FullAddress { get; set; }
        public List<Website> Website { get; set; }
        public List<SocialProfile> SocialProfile { get; set; }
        public List<GoogleMap> GoogleMap { get; set; }
        public List<WorkingHour> WorkingHour { get; set; }
        public List<VideoLink> VideoLink { get; set; }
        public List<Photo> Photos { get; set; }
        public List<Specialization> Specialization { get; set; }
        public List<OtherBusinessCategory> OtherBusinessCategories { get; set; }

        public bool IsCallVisible => !string.IsNullOrEmpty(Phones);
        public bool IsWebSiteVisible => Website != null && Website.Count > 0;
        public bool IsEmailVisible => !string.IsNullOrEmpty(Emails);
        public bool IsGoogleMapVisible => GoogleMap != null && GoogleMap.Count > 0;
        // Text, not bool: BussinessDetailsPage compares it with "True".
        public string IsFacebookVisible => (SocialProfile != null && SocialProfile.Count > 0).ToString();
        public string IsDefaultLogoVisible => string.IsNullOrEmpty(Logo) ? DefaultLogo : Logo;
    }

    public class Website
    {
        public string URL { get; set; }
    }

    public class SocialProfile
    {
        public string URL { get; set; }
    }

    public class GoogleMap
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Day is "1" (Monday) to "7" (Sunday); a row with a Remark is shown as that text instead.
    /// </summary>
    public class WorkingHour
    {
        public string Day { get; set; }
        public string Open { get; set; }
        public string Closed { get; set; }
        public string Remark { get; set; }
    }

    public class VideoLink
    {
        public string Type { get; set; }
        public string Url { get; set; }
    }

    public class Photo
    {
        public string src { get; set; }
    }

    public class Specialization
    {
        public string Value { get; set; }
    }

    public class OtherBusinessCategory
    {
        public string Text { get; set; }
    }
}
