/// <summary>
/// Two match sort orders, most-recent-first at 0 and social aggregation at 1.
/// </summary>
public enum GP_TBM_MatchesSortOrder {
	SORT_ORDER_MOST_RECENT_FIRST,
	SORT_ORDER_SOCIAL_AGGREGATION
}
