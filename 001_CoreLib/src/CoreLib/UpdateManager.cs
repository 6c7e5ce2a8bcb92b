/*
 * Declares two delegates, one receiving aggregation process state and one receiving agent
 * enablement change arguments.
 */
using Seldevel.Controller;

namespace CoreLib;

public delegate void TreeNodeTable(IAggregationProcessState args);

public delegate void TreeNodeType(IAgentEnablementChangedArgs args);
