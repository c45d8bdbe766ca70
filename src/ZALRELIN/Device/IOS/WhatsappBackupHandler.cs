/*
 * Sets up the WhatsApp backup handler by passing two identifier strings to the base handler and
 * requesting the two database files by their backup keys.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS {
    class WhatsappBackupHandler : BaseSocialBackupHandler {
        public WhatsappBackupHandler(AMDevice device) : base(device, "net.whatsapp.WhatsApp", "group.net.whatsapp.WhatsApp.shared") {
            // These are the same keys LoadWhatsappDBTask resolves into its database paths. Each
            // entry starts with an empty value.
            needfiles["7c7fba66680ef796b916b067077cc246adacf01d"] = string.Empty;
            needfiles["b8548dc30aa1030df0ce18ef08b882cf7ab5212f"] = string.Empty;
        }

        public override void OnCheckBackupFile(BackupFileEventArgs e) {
            base.OnCheckBackupFile(e);
        }
    }
}
