/*
 * Holds four settable properties describing one address entry, including a disabled flag.
 */
namespace watchdog2
{
    public class nhmp_address
    {
        public string name { get; set; }
        public string subdomain { get; set; }
        public string nhmws_name { get; set; }
        public bool disabled { get; set; }
    }
}
