/*
 * Enumerations for a menu entry's level and whether it is hidden, visible or disabled.
 */
using Xamarin.Forms;

namespace JalriZa.Models
{
    public enum MenuLevel
    {
        Primo,
        Secondo,
        Profili,
        Exit,
        Ricette
    }
    public enum MenuVisibility
    {
        Nascosto,
        Visibile,
        Disabilitato
    }
}
