/*
 * Starts with every item kind selected and only name matching on. SearchContent and
 * SearchProperties stay false because the constructor never sets them.
 */
namespace BelveNex.SMC.GUI
{
    /// <summary>Search panel options: which kinds of items to search and what to match on.</summary>
    public class SearchOptionsViewModel
    {
        public SearchOptionsViewModel()
        {
            SearchWorkflows = true;
            SearchTasks = true;
            SearchConditions = true;
            SearchProcesses = true;
            SearchTaskAgents = true;
            SearchProcessAgents = true;
            SearchAgentGroups = true;
            SearchUsers = true;
            SearchUserGroups = true;
            SearchName = true;
        }

        /// <summary>
        /// These nine kind flags match the ones on SearchRequestMessage. The last three, which
        /// choose what to match, have no same-named field there.
        /// </summary>
        public bool SearchWorkflows { get; set; }
        public bool SearchTasks { get; set; }
        public bool SearchConditions { get; set; }
        public bool SearchProcesses { get; set; }
        public bool SearchTaskAgents { get; set; }
        public bool SearchProcessAgents { get; set; }
        public bool SearchAgentGroups { get; set; }
        public bool SearchUsers { get; set; }
        public bool SearchUserGroups { get; set; }
        public bool SearchName { get; set; }
        public bool SearchContent { get; set; }
        public bool SearchProperties { get; set; }
    }
}
