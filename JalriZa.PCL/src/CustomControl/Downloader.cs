/*
 * Contract with one method, SaveFile, taking a name and a byte array.
 */
namespace JalriZa.PCL.CustomControl
{
    public interface Downloader
    {
        void SaveFile(string name, byte[] b);


    }

}
