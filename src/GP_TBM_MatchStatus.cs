/// <summary>
/// Five match statuses, MATCH_STATUS_AUTO_MATCHING at 0 through MATCH_STATUS_CANCELED at 4.
/// </summary>
public enum GP_TBM_MatchStatus {
	MATCH_STATUS_AUTO_MATCHING,
	MATCH_STATUS_ACTIVE,
	MATCH_STATUS_COMPLETE,
	MATCH_STATUS_EXPIRED,
	MATCH_STATUS_CANCELED
}
