/// <summary>
/// Four turn statuses, MATCH_TURN_STATUS_INVITED at 0 through MATCH_TURN_STATUS_COMPLETE at 3.
/// </summary>
public enum GP_TBM_MatchTurnStatus {
	MATCH_TURN_STATUS_INVITED,
	MATCH_TURN_STATUS_MY_TURN,
	MATCH_TURN_STATUS_THEIR_TURN,
	MATCH_TURN_STATUS_COMPLETE
}
