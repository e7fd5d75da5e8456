/*
 * Holds a workgroup record as public get/set properties with no attributes, so a serializer maps
 * it by name. The dates are strings, while lastresult and the two counts are ints that default to
 * 0.
 */
namespace service.Infrastructure
{
    public class WorkgroupModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string status { get; set; }

        public int computer_number { get; set; }

        public int users_number { get; set; }

        public string dt_lastbackup { get; set; }

        public string utc_lastbackup { get; set; }

        public int lastresult { get; set; }

        public string dt_ins { get; set; }

        public string dt_lasterror { get; set; }

        public string dt_lastwarning { get; set; }

        public string lastcommand { get; set; }

        public string dt_lastcommand { get; set; }
    }
}
