/*
 * Holds the HPC and Freeway connection settings. It adds per-service FCC and HPC store and
 * terminal overrides to the inherited base IDs, along with domains, an HTTP timeout, a version and
 * a culture.
 */
namespace GALDELOR.FreedomPay.Domain
{
    public class ConfigInfo:ConfigInfoBase
    {
        /// <summary>
        /// The defaults point both domains at the UAT hosts with a 30-second timeout. HPPUrlDomain,
        /// ESKey, FCC and HPC stay null until a caller sets them.
        /// </summary>
        public ConfigInfo()
        {
            HPCVersion = "v1.5";
            HPCUrlDomain= "hpc.uat.freedompay.com";
            FreewayUrlDomain = "cs.uat.freedompay.com";
            HPCTimeout = 30;
            CultureCode = "en-US";
        }

        public ConfigInfoBase FCC { get; set; }
        public ConfigInfoBase HPC { get; set; }

        public string ESKey { get; set; }

        /// <summary>
        /// HPC domain name
        /// </summary>
        public string HPCUrlDomain { get; set; }
        /// <summary>
        /// http timeout in seconds
        /// </summary>
        public int HPCTimeout { get; set; }

        public string FreewayUrlDomain { get; set; }

        public string HPPUrlDomain { get; set; }

        public string HPCVersion { get; set; }

        public string CultureCode { get; set; }
    }
}
