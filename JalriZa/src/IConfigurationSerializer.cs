/*
 * Contract for getting, setting and refreshing the configuration as a list of strings, including
 * background refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalriZa
{
    public interface IConfigurationSerializer
    {
        List<string> GetConfiguration();

        void SetConfiguration(List<string> configuration);

        Task Refresh();
        void BackgroundRefresh();

        void SetRefreshStatuTo(bool status);
    }
}
