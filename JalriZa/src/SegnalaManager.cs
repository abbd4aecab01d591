using System;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.Services;
using JalriZa.Utility;

namespace JalriZa
{
    /// <summary>
    /// Counts the service notices the user has not read yet.
    /// </summary>
    public class SegnalaManager
    {
        private readonly AuthService authService;

        public SegnalaManager(AuthService authService)
        {
            this.authService = authService;
        }

        /// <summary>
        /// Notices published after the notice page was last opened (DateLastNoticeRead); all of
        /// them when it never was, undated ones always.
        /// </summary>
        public async Task<int> GetNumPratiche()
        {
            var segnalazioni = LoginSingleton.getSegnalazioni() ?? await BackendManager.GetSegnalazioni();
            if (segnalazioni == null)
            {
                return 0;
            }
            DateTime lastRead;
            if (!Store.ContainsKey("DateLastNoticeRead", "allusers") || !DateTime.TryParse(Store.Get<string>("DateLastNoticeRead", "allusers"), out lastRead))
            {
                return segnalazioni.Count;
            }
            return segnalazioni.Count(s => !s.Data.HasValue || s.Data.Value > lastRead);
        }
    }
}
