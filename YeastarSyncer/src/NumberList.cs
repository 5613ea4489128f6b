/*
 * Pairs a number string with its num_type string; both start null.
 */
namespace Yeastar_Syncer
{
    public class NumberList
    {
        public string number { get; set; }
        public string num_type { get; set; }
    }
}
