/*
 * Wraps the static AdvancedSearchManager as a stateless service for saved advanced searches:
 * creating, editing, name checks, import and export of parameter sets, getting a search
 * descriptor, and running a search against a connection engine. Every method passes its arguments
 * through unchanged and returns the manager's result, so handling of null, duplicate or missing
 * input is decided by AdvancedSearchManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class AdvancedSearchService : IAdvancedSearchService, IService
    {
        /// <summary>
        /// Constant identifier exposed through IService.
        /// </summary>
        public string ServiceName { get { return "AdvancedSearchService"; } }

        public void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description)
        {
            AdvancedSearchManager.CreateSearchParameters(searchItemParameters, name, description);
        }

        /// <summary>
        /// Takes both the existing and the replacement parameters along with the name and
        /// description, and returns whatever parameters the manager produces.
        /// </summary>
        public SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description)
        {
            return AdvancedSearchManager.EditSavedSearch(searchItemParameters, newSearchItemParameters, name, description);
        }

        public void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters)
        {
            AdvancedSearchManager.ExportSearchParameters(path, searchItemParameters);
        }

        public SearchDescriptor GetDescriptor(ConnectionEngine engine, SearchItemType searchItemType)
        {
            return AdvancedSearchManager.GetDescriptor(engine, searchItemType);
        }

        public void ImportSearchParameters(ConnectionEngine engine, string path)
        {
            AdvancedSearchManager.ImportSearchParameters(engine, path);
        }

        public bool IsSearchParametersExists(string name)
        {
            return AdvancedSearchManager.IsSearchParametersExists(name);
        }

        public Connection[] Search(ConnectionEngine engine, SearchItemParameters parameters)
        {
            return AdvancedSearchManager.Search(engine, parameters);
        }
    }
}
