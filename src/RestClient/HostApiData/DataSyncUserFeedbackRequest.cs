/*
 * Groups the app and device facts first, then the sender and how to reach them, then the star
 * rating, topic, subtopic and comment text.
 */
namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Feedback from the feedback form, with the device it was sent from.
    /// </summary>
    public class DataSyncUserFeedbackRequest
    {
        /// <summary>
        /// These device fields match those of DataSyncConfigurationRequest, with DeviceIdiom added.
        /// </summary>
        public string AppVersionName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceOSVersion { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceIdiom { get; set; }
        public string DeviceId { get; set; }
        public string ContactName { get; set; }
        public string AccountNumber { get; set; }
        public string PreferredContact { get; set; }
        /// <summary>
        /// A plain int, and nothing here limits its range.
        /// </summary>
        public int StarRating { get; set; }
        public string SelectedTopic { get; set; }
        public string SelectedSubTopic { get; set; }
        public string CommentEditor { get; set; }
    }
}
