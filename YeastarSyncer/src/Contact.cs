/*
 * Holds one contact as a plain data object: several phone and fax number strings, company, contact
 * name and email, an integer Id, and a list of Phonebook objects.
 */
namespace Yeastar_Syncer
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;

    public class Contact
    {
        public string Business { get; set; }
        public string Business2 { get; set; }
        public string Business_fax { get; set; }
        public string Company { get; set; }
        public string Contact_name { get; set; }
        public string Email { get; set; }
        public string Home { get; set; }
        public string Home2 { get; set; }
        public string Home_fax { get; set; }
        public int Id { get; set; }
        public string Mobile { get; set; }
        public string Mobile2 { get; set; }
        public string Other { get; set; }
        /// <summary>
        /// There is no initializer, so this stays null until it is assigned.
        /// </summary>
        public List<Phonebook> PhonebookList { get; set; }
    }
}
