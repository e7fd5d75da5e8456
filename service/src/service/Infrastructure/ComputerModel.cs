/*
 * Carries one computer's record as public get/set properties with no serialization attributes, so
 * a serializer maps it by the property names exactly as written. The dt_ fields are plain strings,
 * kept in whatever text form they arrive in. The int fields default to 0 when not set.
 */
using service.Utility;
namespace service.Infrastructure
{
    public class ComputerModel
    {
        /// <summary>
        /// id and id_workgroup are strings, so identifiers are kept as text and never parsed.
        /// </summary>
        public string id { get; set; }

        public string computer_code { get; set; }

        public string name { get; set; }

        public string status { get; set; }

        public string note { get; set; }

        public int jobs_number { get; set; }

        public string id_workgroup { get; set; }

        public string name_workgroup { get; set; }

        public int favorites { get; set; }

        /// <summary>
        /// The full and the short Windows version text are stored side by side.
        /// </summary>
        public string windowsversion_full { get; set; }

        public string windowsversion { get; set; }

        public int server_os { get; set; }

        public int R2 { get; set; }

        public string ipaddress { get; set; }

        public string ipaddress_lan { get; set; }

        public string language { get; set; }

        public string country { get; set; }

        public string machine_guid { get; set; }

        public string mac_address { get; set; }

        /// <summary>
        /// Keepalive times are kept separately for each part: dt_lastkeepalive_ihs,
        /// dt_lastkeepalive_backup and dt_lastkeepalive_remote.
        /// </summary>
        public string dt_lastkeepalive_ihs { get; set; }

        public string license_type_backup { get; set; }

        public string installed_backup { get; set; }

        public string ixlebex_version { get; set; }

        public int service_backup { get; set; }

        public int schedulation { get; set; }

        public string dt_firstcreation { get; set; }

        public string dt_lastupdate_backup { get; set; }

        public int command_backup { get; set; }

        public string dt_lastcommand { get; set; }

        public string dt_lastkeepalive_backup { get; set; }

        public string installed_remote { get; set; }

        public string code_remote { get; set; }

        public string pw_remote { get; set; }

        public string dt_lastkeepalive_remote { get; set; }

        public string username_client_remote { get; set; }

        public int pw_custom_remote { get; set; }

        public string gateway_address_remote { get; set; }

        public int viewonly_remote { get; set; }

        public int connected_remote { get; set; }

        public int command_remote { get; set; }

        public int service_remote { get; set; }

        public string path_remote { get; set; }

        public string installed_iav { get; set; }

        public string agent_current_version { get; set; }
    }
}
