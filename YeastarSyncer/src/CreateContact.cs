/*
 * Plain settable properties of one company contact, filled by callers and sent as they stand;
 * UpdateContact inherits every one of them and adds only the id.
 */
namespace Yeastar_Syncer
{
    using System.Collections.Generic;

    /// <summary>
    /// Body of a company_contact/create request; AddCompanyContact sends these members.
    /// </summary>
    public class CreateContact
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string company { get; set; }
        public string email { get; set; }
        /// <summary>
        /// Neither list is created here, so both stay null until a caller assigns one.
        /// </summary>
        public List<int> phonebook_id_list { get; set; }
        public string remark { get; set; }
        public string zip_code { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string country { get; set; }
        public List<NumberList> number_list { get; set; }
    }
}
