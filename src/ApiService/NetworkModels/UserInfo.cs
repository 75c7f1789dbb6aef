/*
 * The user's personal info as the personal-info endpoint returns it. LocalDatabase keeps the whole
 * object as JSON in a single row, and the lowercase snake names match the JSON fields directly.
 */
namespace LantaVia.ApiService.NetworkModels;

public class UserInfo
{
    public PersonalInfo personal_info { get; set; }
}

public class PersonalInfo
{
    public string id { get; set; }
    public string name { get; set; }
    public int sid { get; set; }
    public string mobile { get; set; }
    public string ck { get; set; }
    /// <summary>
    /// Nullable, so an answer without an interval stays null instead of reading as 0.
    /// </summary>
    public double? server_log_file_send_interval { get; set; }
    public BurlConfig burl_config { get; set; }
    public bool mains_test { get; set; }
    public string mcq_test_integration_type { get; set; }
    public bool chat { get; set; }
    public bool mentoring { get; set; }
    public bool live_class { get; set; }
    public bool all_courses { get; set; }
    public string all_courses_tab_name { get; set; }
}

public class BurlConfig
{
    /// <summary>
    /// Starts empty, so an answer lacking the field gives an empty mirror list rather than null.
    /// </summary>
    public List<string> alternate_burl_list { get; set; } = new();
    public string test_path { get; set; }
    public bool log_to_server { get; set; }
    public int min_latency_in_ms { get; set; }
}
