/*
 * Hardware licence of a unit's controller module, asked by SolnoNorTCP.EstablishHardwareLicense.
 * Update gives this program's version; CheckModule confirms no module licence (null), so the
 * licence fields of DeviceData stay empty and the check stays in force.
 */
using System.Reflection;

namespace PumpControl.Comm.SolnoNor
{
    public class HardwareLicense
    {
        private readonly Device _device;

        public HardwareLicense(Device device)
        {
            _device = device;
        }

        public class SoftwareLicenseInfo
        {
            public string SoftwareVersion { get; set; }
        }

        public class ModuleLicense
        {
            public string Company { get; set; }
            public string LicenseId { get; set; }
            public string LicenseName { get; set; }
            public DateTime ExpirationDateTimeUtc { get; set; }
            public DateTime ValidityDateTimeUtc { get; set; }
            public DateTime SubscriptionDateTimeUtc { get; set; }
        }

        public Task<SoftwareLicenseInfo> Update()
            => Task.FromResult(new SoftwareLicenseInfo { SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() });

        public Task<ModuleLicense> CheckModule(SoftwareLicenseInfo info, string cloudServiceUrl)
            => Task.FromResult<ModuleLicense>(null);
    }
}
