using Newtonsoft.Json;

namespace BrareRix.Models
{
    /// <summary>
    /// Facebook profile result.
    /// </summary>
    public class FacebookProfile 
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the picture.
        /// </summary>
        /// <value>The picture.</value>
        public Picture Picture { get; set; }

        /// <summary>
        /// Gets or sets the local.
        /// </summary>
        /// <value>The local.</value>
        public string Locale { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the cover.
        /// </summary>
        /// <value>The cover.</value>
        public Cover Cover { get; set; }

        /// <summary>
        /// Gets or sets the age range.
        /// </summary>
        /// <value>The age range.</value>
        [JsonProperty("age_range")]
        public AgeRange AgeRange { get; set; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>The devices.</value>
        public Device[] Devices { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        [JsonProperty("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the gender.
        /// </summary>
        /// <value>The gender.</value>
        public string Gender { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is verified.
        /// </summary>
        /// <value><c>true</c> if this instance is verified; otherwise, <c>false</c>.</value>
        [JsonProperty("verified")]
        public bool IsVerified { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }
    }

    /// <summary>
    /// Picture representation.
    /// </summary>
    public class Picture
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public Data Data { get; set; }
    }

    /// <summary>
    /// Data representation.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is silhouette.
        /// </summary>
        /// <value><c>true</c> if this instance is silhouette; otherwise, <c>false</c>.</value>
        [JsonProperty("is_silhouette")]
        public bool IsSilhouette { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
    }

    /// <summary>
    /// Cover representation.
    /// </summary>
    public class Cover
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the offset y.
        /// </summary>
        /// <value>The offset y.</value>
        [JsonProperty("offset_y")]
        public int OffsetY { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source { get; set; }
    }

    /// <summary>
    /// Age range representation.
    /// </summary>
    public class AgeRange
    {
        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public int Min { get; set; }
    }
    
    /// <summary>
    /// Device representation.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Gets or sets the os.
        /// </summary>
        /// <value>The os.</value>
        public string Os { get; set; }
    }
}
