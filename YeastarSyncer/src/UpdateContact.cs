namespace Yeastar_Syncer
{
    /// <summary>
    /// Body of a company_contact/update request: the members of a create request, and the id of
    /// the contact to change.
    /// </summary>
    public class UpdateContact : CreateContact
    {
        public int id { get; set; }
    }
}
