/// <summary>
/// Groups the board data, the gem naming helper and the selection logic for the match-3 board,
/// building the first two from the given storage and player data.
/// </summary>
internal class Match3Manager
{
  private ILogger logger;

  private PlayerPersistentData playerData;

  public BoardData boardData;

  public GemData gemData;

  public BoardSelectLogic selectLogic = new BoardSelectLogic();

  public Match3Manager(ILogger logger, LocalDataStorage localDataStorage, PlayerPersistentData playerData)
  {
    this.logger = logger;
    this.playerData = playerData;
    boardData = new BoardData(localDataStorage);
    gemData = new GemData(playerData);
  }
}
