/*
 * Holds one coded value: its code system, code and display text.
 */
namespace JalriZa.Models
{
    public class Coding
    {
        public string System { get; set; }
        public string Code { get; set; }
        public string Display { get; set; }
    }
}
