/*
 * Describes a phonebook by integer Id and Total plus Name and MemberSelect strings.
 */
namespace Yeastar_Syncer
{
    public class Phonebook
    {
        public int Id { get; set; }
        public string MemberSelect { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
    }
}
