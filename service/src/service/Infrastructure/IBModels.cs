/*
 * Defines the data shapes exchanged with the web console: the backup post response, the jobs on a
 * computer, and login input and output.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Management;
using service.Utility;
using System.Security;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace service.Infrastructure
{
    /// <summary>
    /// With [DataContract], both Json.NET and DataContractSerializer read and write only the
    /// [DataMember] properties, under the names given in each attribute.
    /// </summary>
    [DataContract]
    public class IxlebexBackupPostResponse
    {
        [DataMember(Name = "guid_computer")]
        public String guid_computer { get; set; }
        [DataMember(Name = "wg_name")]
        public String wg_name { get; set; }
        [DataMember(Name = "wg_id")]
        public String wg_id { get; set; }
    }

    // jobs models.
    public class JobsModels
    {
        [DataContract]
        public class JobsInPcModel
        {
            [DataMember(Name = "local_guid")]
            public string local_guid { get; set; }
            /// <summary>
            /// command is an int here, while IBComputerData.command_backup is a string.
            /// </summary>
            [DataMember(Name = "command")]
            public int command { get; set; }
            [DataMember(Name = "scheduling")]
            public string scheduling { get; set; }

        }
        [DataContract]
        public class IBComputerData
        {
            [DataMember(Name = "command_backup")]
            public string command_backup { get; set; }
            [DataMember(Name = "jobs_list")]
            public List<JobsInPcModel> jobs_list { get; set; }
        }
    }

    // login.
    public class LoginModels 
    {
        /// <summary>
        /// Only access_token, userName, issued and expires are data members. Under this opt-in
        /// contract, token_type, expires_in, firstName, lastName, Email and Roles stay unset when
        /// the class is deserialized.
        /// </summary>
        [DataContract]
        public class LoginOutput
        {
            [DataMember(Name="access_token")]
            public string access_token { get; set; } // encrypted.
            public string token_type { get; set; }
            public string expires_in { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            [DataMember(Name="userName")]
            public string userName { get; set; }
            public string Email { get; set; }
            public string Roles { get; set; }
            [DataMember(Name="issued")]
            public DateTime issued { get; set; }
            [DataMember(Name="expires")]
            public DateTime expires { get; set; }
        }
        /// <summary>
        /// This class has no attributes, so a serializer uses the property names as written,
        /// username and password.
        /// </summary>
        public class LoginInput
        {
            public string username { get; set; }
            public string password { get; set; }
        }
    }
}
