/*
 * Personal details of a customer: names, email and three phone numbers, all plain strings.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPersonalDetailsReponse
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string PreferredName { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string MobilePhone { get; set; }
    }
}
