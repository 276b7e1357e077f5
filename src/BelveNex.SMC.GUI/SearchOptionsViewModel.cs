namespace BelveNex.SMC.GUI
{
    /// <summary>Search panel options: which kinds of items to search and what to match on.</summary>
    public class SearchOptionsViewModel
    {
        public bool SearchWorkflows { get; set; } = true;
        public bool SearchTasks { get; set; } = true;
        public bool SearchConditions { get; set; } = true;
        public bool SearchProcesses { get; set; } = true;
        public bool SearchTaskAgents { get; set; } = true;
        public bool SearchProcessAgents { get; set; } = true;
        public bool SearchAgentGroups { get; set; } = true;
        public bool SearchUsers { get; set; } = true;
        public bool SearchUserGroups { get; set; } = true;
        public bool SearchName { get; set; } = true;
        public bool SearchContent { get; set; }
        public bool SearchProperties { get; set; }
    }
}
