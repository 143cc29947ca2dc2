/*
 * Holds one referee's id and display name as plain properties.
 */
namespace ZenneBex.Classes
{
    public class RPReferee
    {
        public string refereeid { get; set; }
        public string ref_name { get; set; }
    }
}
