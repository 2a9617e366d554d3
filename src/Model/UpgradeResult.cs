/*
 * Carries the result of an upgrade check: availability, version, download address, upgrade type
 * and an Excel upgrade flag.
 */
namespace SyreRo.Model {
    internal class UpgradeResult {
        public bool IsUpgradeAvailable {
            get; set;
        }

        public string Version {
            get; set;
        }

        public string DownloadUrl {
            get; set;
        }

        public string UpgradeType {
            get; set;
        }

        public bool CanUpgradeFromExcel {
            get; set;
        }
    }
}
