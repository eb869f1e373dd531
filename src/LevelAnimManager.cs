/*
 * Animates a scrolling level backdrop. Four ground tiles travel step by step along negative Z and
 * are recycled to the front, while two clouds and two mountains slide horizontally in opposite
 * directions and wrap around. ReadObjects must run first: it gathers the tiles, the backgrounds
 * and the tagged decor pieces, then dresses each tile from the decor pools. Enable places
 * everything at its start position and begins the moves frozen, and Play or PlayLoop unpauses
 * them; after that, each move's finish event schedules the next move. Under Play the animation
 * pauses itself and raises OnLevelAnimFinish after two tile recycles, while PlayLoop keeps going.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class LevelAnimManager {
  const string GROUND_TILE_NAME = "groundTile";
  const string GROUND_TILE_POOL = "groundTilePool";
  const string OBJECTS_POOL_NAME = "objectsPool";
  const string CLOUDS_NAME = "clouds";
  const string CLOUD_NAME = "cloud";
  const string MOUNTAIN_NAME = "mountain";
  const string MOUNTAINS_NAME = "mountains";
  const string SMALL_DECOR_TAG = "smallDecor";
  const string BIG_DECOR_TAG = "bigDecor";
  const string HUGE_DECOR_TAG = "hugeDecor";
  const int GROUND_TILES_COUNT = 4;

  const float HORIZONTAL_MOVE_TIME = 32.5f;
  const float GROUND_TILE_SPEED = 13f;

  private GameObject levelObject = null;
  private Transform decorPool = null;

  // Level objects pools
  private List<GroundTile> groundTileList = new List<GroundTile>();
  /// <summary>
  /// Tile ids in recycle order: entry 0 is the oldest tile and entry 3 the most recently recycled
  /// one. Each recycle drops entry 0 and appends the recycled tile's id, and StopLevel and Dispose
  /// reset the list to 0..3.
  /// </summary>
  private List<int> groundTileIndexList = new List<int> { 0, 1, 2, 3 };
  /// <summary>
  /// Start positions are 10 units apart on Z and are matched to tiles by list position in
  /// StartLevel, so tile 0 starts furthest back at -30.
  /// </summary>
  private List<Vector3> groundTileStartPosList = new List<Vector3> {
    new Vector3(0,0,-30),
    new Vector3(0,0,-20),
    new Vector3(0,0,-10),
    new Vector3(0,0,0)
  };

  /// <summary>
  /// Filled in ReadObjects in the same order as cloudObjects and mountainObjects, so StartLevel can
  /// pair them by index.
  /// </summary>
  private List<Vector3> cloudStartPosList = new List<Vector3>();
  private List<Vector3> mountainStartPosList = new List<Vector3>();

  private List<GameObject> smallDecorPool = new List<GameObject>();
  private List<GameObject> bigDecorPool = new List<GameObject>();
  private List<GameObject> hugeDecorPool = new List<GameObject>();

  /// <summary>
  /// Counts tile recycles since Play. The value -1, set by PlayLoop, turns counting off, and
  /// reaching 2 ends the animation.
  /// </summary>
  private int StopCounter = 0;

  private List<MovableBackground> cloudObjects = new List<MovableBackground>();
  private List<MovableBackground> mountainObjects = new List<MovableBackground>();

  /// <summary>
  /// One horizontal wrap step of 90 units for clouds and mountains; shiftVerticalPos is the length
  /// of one ground tile.
  /// </summary>
  private Vector3 shiftHorizontalPos = new Vector3(90, 0, 0);
  private Vector3 shiftVerticalPos = new Vector3(0, 0, 10);

  /// <summary>
  /// A position in groundTileIndexList, not a tile id, naming the tile that holds the boss.
  /// </summary>
  private int bossTileId = 2;

  private bool pause = false;

  public event EventHandler OnLevelAnimFinish;

  private ILogger logger;
  public LevelAnimManager(ILogger logger) {
    this.logger = logger;
  }

  public void ReadObjects(GameObject go) {
    levelObject = go;
    decorPool = go.transform.FindChild(OBJECTS_POOL_NAME);
    // Tag searches cover the whole scene rather than just go, and Unity returns only active
    // objects, so decor must be active when this runs.
    foreach (GameObject obj in GameObject.FindGameObjectsWithTag(SMALL_DECOR_TAG)) {
      if (obj == null) {
        continue;
      }
      smallDecorPool.Add(obj);
    }
    foreach (GameObject obj in GameObject.FindGameObjectsWithTag(BIG_DECOR_TAG)) {
      if (obj == null) {
        continue;
      }
      bigDecorPool.Add(obj);
    }
    foreach (GameObject obj in GameObject.FindGameObjectsWithTag(HUGE_DECOR_TAG)) {
      if (obj == null) {
        continue;
      }
      hugeDecorPool.Add(obj);
    }

    //
    // Готовим пулл земли
    //
    Transform groundTilePoll = go.transform.FindChild(GROUND_TILE_POOL);
    if (groundTilePoll != null) {
      // Tiles are looked up by the names groundTile0..groundTile3. A missing one is skipped, so
      // the list can be shorter and its positions then no longer match tile ids.
      for (int id = 0; id < GROUND_TILES_COUNT; ++id) {
        string groundTileName = GROUND_TILE_NAME + id;

        Transform trGroundTileObject = groundTilePoll.FindChild(groundTileName);
        if (trGroundTileObject == null) {
          continue;
        }
        GroundTile groundTile = new GroundTile(trGroundTileObject.gameObject, id);
        groundTile.OnMoveFinish += onGroundTileMoveFinish;
        groundTileList.Add(groundTile);
      }
    }
    //
    // Готовим фон облаков
    //    
    Transform cloudTransforms = go.transform.FindChild(CLOUDS_NAME);
    // Only cloud0 and cloud1 are read; a missing one is skipped and gets no start position.
    for (int i = 0; i < 2; ++i) { // облаков всего два 
      {
        string cloudName = CLOUD_NAME + i;
        Transform trCloudObject = cloudTransforms.transform.FindChild(cloudName);
        if (trCloudObject == null) {
          continue;
        }
        MovableBackground cloudMovableObject = new MovableBackground(trCloudObject.gameObject);
        cloudMovableObject.OnMoveFinish += onCloudMoveFinish;
        cloudObjects.Add(cloudMovableObject);
        cloudStartPosList.Add(trCloudObject.gameObject.transform.localPosition);
      }
    }
    //
    // Готовим фон гор
    //    
    Transform mountainTransforems = go.transform.FindChild(MOUNTAINS_NAME);
    for (int i = 0; i < 2; ++i) { // гор всего две
      {
        string mountainName = MOUNTAIN_NAME + i;
        Transform trmountainObject = mountainTransforems.transform.FindChild(mountainName);
        if (trmountainObject == null) {
          continue;
        }
        MovableBackground mountainMovableObject = new MovableBackground(trmountainObject.gameObject);
        mountainMovableObject.OnMoveFinish += onMountainMoveFinish;
        mountainObjects.Add(mountainMovableObject);
        mountainStartPosList.Add(trmountainObject.gameObject.transform.localPosition);
      }
    }
    // Every tile gets its first decor here. Pieces are taken out of the pools, so later tiles get
    // fewer once a pool runs dry.
    for (int i = 0; i < groundTileList.Count; ++i) {
      if (groundTileList[i] == null) {
        continue;
      }
      SetTileDecor(groundTileList[i]);
    }
  }

  /// <summary>
  /// Gives each tile its first target from its start slot. With the start list, index 1 sits at z
  /// -20 and gets PosIndex 3 with the target -shiftVerticalPos*3, and index 3 at z 0 gets PosIndex
  /// 1. Index 0 is already at the back, so it goes straight to PosIndex 4 in MoveAndHide, fades
  /// out, and is recycled on its first finish.
  /// </summary>
  private void StartMoveTile(GroundTile tile, int index) {
    if (index == 0) {
      //первый тайл на сцене - самый последний - специально прячем его от глаз подальше.
      tile.MoveConstantSpeed(-shiftVerticalPos * GROUND_TILES_COUNT, GROUND_TILE_SPEED);
      tile.AlphaShow(false, 1);
      tile.State = GroundTileState.MoveAndHide;
      tile.PosIndex = GROUND_TILES_COUNT;
    }
    else {
      tile.MoveConstantSpeed(-shiftVerticalPos * (GROUND_TILES_COUNT - index), GROUND_TILE_SPEED);
      tile.State = GroundTileState.Move;
      tile.PosIndex = GROUND_TILES_COUNT - index;
    }
  }

  private void StartMoveCloud(MovableBackground cloud, int index) {
    // Cloud i travels 90*(i+1) units in 32.5*(i+1) seconds, so both clouds move at about 2.77
    // units per second and the second one simply runs longer before its first wrap.
    cloud.Move(shiftHorizontalPos * (index + 1), HORIZONTAL_MOVE_TIME * (index + 1));
  }

  private void StartMoveMountain(MovableBackground mountain, int index) {
    mountain.Move(-shiftHorizontalPos * (index + 1), HORIZONTAL_MOVE_TIME * (index + 1));
  }

  /// <summary>
  /// Drives the tile cycle. In Move state each finish advances PosIndex by one and starts the next
  /// step, and when PosIndex reaches GROUND_TILES_COUNT the tile fades out during that last step.
  /// After the hidden step the tile is recycled: its decor is swapped, it returns to local zero
  /// with PosIndex 1 and it fades in, so the row of tiles never runs out.
  /// </summary>
  private void onGroundTileMoveFinish(object sender, EventArgs e) {
    GroundTile tile = sender as GroundTile;
    if (tile == null) {
      return;
    }
    if (tile.State == GroundTileState.Move) {
      ++tile.PosIndex;
      tile.MoveConstantSpeed(-shiftVerticalPos * tile.PosIndex, GROUND_TILE_SPEED);
      if (tile.PosIndex == GROUND_TILES_COUNT) {
        tile.State = GroundTileState.MoveAndHide;
        tile.AlphaShow(false, 1);
      }
    }
    else if (tile.State == GroundTileState.MoveAndHide) {
      tile.PosIndex = 1;
      // Rotating the order list keeps entry 3 pointing at the newest tile and entry 2 at the boss
      // tile that GetBossHolder uses.
      groundTileIndexList.RemoveAt(0);
      groundTileIndexList.Add(tile.Id);
      tile.State = GroundTileState.Move;

      // Decor must go back to the pools before SetTileDecor runs. Otherwise the tile's holders
      // would still be full and its old pieces could not be picked again.
      ClearTileDecor(tile);

      SetTileDecor(tile);

      tile.GroundObject.transform.localPosition = Vector3.zero;
      tile.MoveConstantSpeed(-shiftVerticalPos * tile.PosIndex, GROUND_TILE_SPEED);
      tile.AlphaShow(true, 1);

      // Example under Play: the first two recycles raise StopCounter to 1 and then 2. At 2
      // everything pauses and the newest tile's decor is hidden before listeners are told the run
      // is over.
      if (StopCounter != -1) {
        ++StopCounter;
      }
      if (StopCounter == 2) {
        Pause(true);
        EnableDecorOnLastTile(false);
        if (this.OnLevelAnimFinish != null) {
          this.OnLevelAnimFinish(this, EventArgs.Empty);
        }
      }
    }
  }

  private void onCloudMoveFinish(object sender, EventArgs e) {
    MovableBackground cloud = sender as MovableBackground;
    if (cloud == null) {
      return;
    }
    // After its first pass a cloud wraps to x -90 and crosses 180 units in 65 seconds. That is the
    // same speed as the first pass, so the loop looks continuous.
    cloud.Owner.transform.localPosition = -shiftHorizontalPos;
    cloud.Move(shiftHorizontalPos * 2, 65);
  }

  private void onMountainMoveFinish(object sender, EventArgs e) {
    MovableBackground mountain = sender as MovableBackground;
    if (mountain == null) {
      return;
    }
    // Mirror of the cloud wrap: restart at x +90 and cross to -90.
    mountain.Owner.transform.localPosition = shiftHorizontalPos;
    mountain.Move(-shiftHorizontalPos * 2, 65);
  }

  /// <summary>
  /// Resets the recycle count so that Play stops after two recycles. It then unpauses and shows the
  /// decor on the newest tile, which the previous stop may have hidden.
  /// </summary>
  public void Play() {
    StopCounter = 0;
    Pause(false);
    EnableDecorOnLastTile(true);
  }

  public void PlayLoop() {
    StopCounter = -1;
    Pause(false);
    EnableDecorOnLastTile(true);
  }

  public bool IsPlaying() {
    return !pause;
  }

  /// <summary>
  /// Freezes or resumes every tile and background. IsPlaying reports the last value set here or by
  /// StopLevel.
  /// </summary>
  public void Pause(bool enable) {
    this.pause = enable;
    for (int i = 0; i < groundTileList.Count; ++i) {
      groundTileList[i].Pause(enable);
    }
    for (int i = 0; i < cloudObjects.Count; ++i) {
      cloudObjects[i].Pause(enable);
    }
    for (int i = 0; i < mountainObjects.Count; ++i) {
      mountainObjects[i].Pause(enable);
    }
  }

  /// <summary>
  /// Fills free small and big holders with randomly chosen pieces until the tile is full or the
  /// pool is empty. A piece taken is removed from its pool, so only one tile uses it at a time. The
  /// i &lt; 1 bound limits huge decor to at most one piece per call.
  /// </summary>
  private void SetTileDecor(GroundTile tile) {
    while (tile.HaveFreeSmallHolders) {
      if (smallDecorPool.Count == 0) {
        break;
      }
      int i = UnityEngine.Random.Range(0, smallDecorPool.Count);
      GameObject freeDecor = smallDecorPool[i];
      smallDecorPool.RemoveAt(i);
      tile.SetSmallDecor(freeDecor);
    }
    while (tile.HaveFreeBigHolders) {
      if (bigDecorPool.Count == 0) {
        break;
      }
      int i = UnityEngine.Random.Range(0, bigDecorPool.Count);
      GameObject freeDecor = bigDecorPool[i];
      bigDecorPool.RemoveAt(i);
      tile.SetBigDecor(freeDecor);
    }
    for (int i = 0; tile.HaveFreeHugeHolders && i < 1; ++i) {
      if (hugeDecorPool.Count == 0) {
        break;
      }
      int j = UnityEngine.Random.Range(0, hugeDecorPool.Count);
      GameObject freeDecor = hugeDecorPool[j];
      hugeDecorPool.RemoveAt(j);
      tile.SetHugeDecor(freeDecor);
    }
  }

  /// <summary>
  /// Reparents each piece under the pool object with local position zero and scale one, then puts
  /// it back in its pool so SetTileDecor can pick it again.
  /// </summary>
  private void ClearTileDecor(GroundTile tile) {
    var smallDecors = tile.GetSmallDecors();
    for (int i = 0; i < smallDecors.Count; ++i) {
      smallDecors[i].transform.parent = decorPool.transform;
      smallDecors[i].transform.localPosition = Vector3.zero;
      smallDecors[i].transform.localScale = Vector3.one;
      smallDecorPool.Add(smallDecors[i]);
    }
    tile.ClearSmallDecor();

    var bigDecors = tile.GetBigDecors();
    for (int i = 0; i < bigDecors.Count; ++i) {
      bigDecors[i].transform.parent = decorPool.transform;
      bigDecors[i].transform.localPosition = Vector3.zero;
      bigDecors[i].transform.localScale = Vector3.one;
      bigDecorPool.Add(bigDecors[i]);
    }
    tile.ClearBigDecor();

    var hugeDecors = tile.GetHugeDecors();
    for (int i = 0; i < hugeDecors.Count; ++i) {
      hugeDecors[i].transform.parent = decorPool.transform;
      hugeDecors[i].transform.localPosition = Vector3.zero;
      hugeDecors[i].transform.localScale = Vector3.one;
      hugeDecorPool.Add(hugeDecors[i]);
    }
    tile.ClearHugeDecor();
  }

  private void SlowdownGroundTiles(float slowdownSpeed) {
    for (int i = 0; i < groundTileList.Count; ++i) {
      groundTileList[i].Slowdown(slowdownSpeed);
    }
  }

  public Transform GetBossHolder() {
    // bossTileId selects the third-oldest tile in the recycle order, so the tile chosen changes
    // after every recycle.
    int index = groundTileIndexList[bossTileId];
    if (index != -1 && index < groundTileList.Count) {
      return groundTileList[index].GetBossHolder();
    }
    return null;
  }

  private void EnableDecorOnLastTile(bool enable) {
    // Entry 3 is the most recently recycled tile.
    int index = groundTileIndexList[3];
    if (index != -1 && index < groundTileList.Count) {
      groundTileList[index].EnableDecor(enable);
    }
  }

  /// <summary>
  /// Resets tiles, clouds and mountains to their recorded start positions and starts their first
  /// moves. It then pauses at once, so nothing moves until Play or PlayLoop.
  /// </summary>
  private void StartLevel() {
    this.StopCounter = 0;
    for (int i = 0; i < groundTileList.Count; ++i) {
      groundTileList[i].GroundObject.transform.localPosition = groundTileStartPosList[i];
      StartMoveTile(groundTileList[i], i);
    }
    for (int i = 0; i < cloudObjects.Count; ++i) {
      cloudObjects[i].Owner.transform.localPosition = cloudStartPosList[i];
      StartMoveCloud(cloudObjects[i], i);
    }
    for (int i = 0; i < mountainObjects.Count; ++i) {
      mountainObjects[i].Owner.transform.localPosition = mountainStartPosList[i];
      StartMoveMountain(mountainObjects[i], i);
    }
    this.Pause(true);
  }

  /// <summary>
  /// Sets the pause flag directly without pausing the children, then stops every move. It also
  /// restores the recycle order to 0..3, so the next StartLevel again matches tile ids to list
  /// positions.
  /// </summary>
  private void StopLevel() {
    this.pause = true;
    EnableDecorOnLastTile(true);
    // The update part writes i into entry i before incrementing, which gives 0, 1, 2, 3.
    for (int i = 0; i < groundTileIndexList.Count; groundTileIndexList[i] = i, ++i) {
    }
    foreach (GroundTile groundTile in groundTileList) {
      groundTile.Stop();
    }
    foreach (MovableBackground cloud in cloudObjects) {
      cloud.Stop();
    }
    foreach (MovableBackground mountain in mountainObjects) {
      mountain.Stop();
    }
  }

  public void Disable() {
    if (levelObject != null) {
      levelObject.SetActive(false);
      StopLevel();
    }
  }

  public void Enable() {
    if (levelObject != null) {
      levelObject.SetActive(true);
      StartLevel();
    }
  }

  /// <summary>
  /// Handlers are detached before each child is disposed, so no finish event reaches this manager
  /// afterwards.
  /// </summary>
  public void Dispose() {
    for (int i = 0; i < groundTileIndexList.Count; groundTileIndexList[i] = i, ++i) {
    }

    for (int i = 0; i < groundTileList.Count; ++i) {
      groundTileList[i].OnMoveFinish -= onGroundTileMoveFinish;
      groundTileList[i].Dispose();
    }
    for (int i = 0; i < cloudObjects.Count; ++i) {
      cloudObjects[i].OnMoveFinish -= onCloudMoveFinish;
      cloudObjects[i].Dispose();
    }
    for (int i = 0; i < mountainObjects.Count; ++i) {
      mountainObjects[i].OnMoveFinish -= onMountainMoveFinish;
      mountainObjects[i].Dispose();
    }
    groundTileList.Clear();
    smallDecorPool.Clear();
    bigDecorPool.Clear();
    hugeDecorPool.Clear();
    cloudObjects.Clear();
    mountainObjects.Clear();
  }
}
