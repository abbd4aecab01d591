/*
 * Platform contract to hide the on-screen keyboard and report whether it is open.
 */
namespace JalriZa.Utility
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();

        bool isKeyboardOpen();
    }
}
