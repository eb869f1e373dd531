/*
 * Keeps the player's persistent state on top of a Login record and its user: currencies, levels,
 * energy, pets, friends, settings and rate-app fields. Init must run first. It stores the login,
 * the local storage and the transport, subscribes to storage write completion and to two server
 * commands, and builds the pet lists. Setters of stored values change the login record and then
 * call saveChangedData, which asks local storage to write. OnChange is raised only when that write
 * completes. Energy regenerates lazily from a due timestamp in syncEnergy, which Update checks
 * every frame, and pet changes are mirrored back into login.user.pets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PlayerPersistentData : MonoBehaviour
{
    public const int MAX_ENERGY = 100;
    /// <summary>
    /// Seconds needed to restore one energy point, compared against epoch-second timestamps.
    /// </summary>
    public const int ENERGY_RESTORE_TIME = 600;

    /// <summary>
    /// Amounts collected during a level, added onto the balances by ReciveGameResult when it is
    /// set.
    /// </summary>
    public class GameResult
    {
        public int collectedKeys;
        public int collectedDiamonds;
        public int collectedGold;
        public int collectedPlatina;
    }

    public class PlayerPersistentEventArgs : EventArgs
    {
        public enum PlayerPersistentState
        {
            DiamontChange
        }
        public PlayerPersistentState State { get; set; }
    }
    
    /// <summary>
    /// Raised after each completed storage write, not at the moment a value changes.
    /// </summary>
    public event EventHandler OnChange;
    public event EventHandler OnDiamondsChange;
    public event EventHandler OnEnergyChange;
    public event EventHandler OnDailyBonusStatusChange;
    public event EventHandler OnFriendsReceived;
    public event EventHandler OnFacebookAuth;
    public event EventHandler OnRemapLogin;

    private LocalDataStorage localDataStorage;
    private Login login;
    /// <summary>
    /// Holds at most one active pet per PetType. The values are the same PetData instances held in
    /// allAvailablePets, and updateLoginPetValues relies on that reference identity.
    /// </summary>
    private Dictionary<PetType, PetData> activePets = new Dictionary<PetType, PetData>();
    private List<PetData> allAvailablePets = new List<PetData>();
    /// <summary>
    /// Exposed through Setting and kept only in memory, starting at 1.
    /// </summary>
    private int mapType    = 1;
    private ClientTransportManager transport;
    List<int> defaultDamages;
    List<FriendData> friends;
    PetPrototypesServerCollection petPrototypes;

    public void Init( Login login, LocalDataStorage localDataStorage, List<int> defaultDamages, PetPrototypesServerCollection petPrototypes, ClientTransportManager transport, bool loginNew )
    {
        this.login = login;
        this.localDataStorage = localDataStorage;
        // Subscribed here so that every completed write raises OnChange.
        this.localDataStorage.WriteComplete += localDataStorage_WriteComplete;
        this.petPrototypes = petPrototypes;
        this.defaultDamages = defaultDamages;
        this.transport = transport;

        transport.AddCommandListener( "addusers", onFriends );
        transport.AddCommandListener( "updateuser", onUpdateuser );

        this.LoginNew = loginNew;
        // Needs login and petPrototypes assigned above, since it reads both.
        readPets();
    }

    void onUpdateuser( Command cmd )
    {
    }

    /// <summary>
    /// Any product other than the two named ids credits payItem.pointSumm through DiamondCount,
    /// which saves and raises OnDiamondsChange.
    /// </summary>
    public void OnPurchaseSucceededExt( String productId, PayItem payItem )
    {
        if ( productId == "restore_energy" )
            ;
        else
            if ( productId == "add_moves" )
                ;
            else
                DiamondCount += payItem.pointSumm;
    }


    /// <summary>
    /// Rebuilds both pet collections from login.user.pets, parsing each record's "type.subtype"
    /// string. If several active records share a PetType, the last one iterated becomes the active
    /// pet.
    /// </summary>
    private void readPets()
    {
        allAvailablePets.Clear();
        activePets.Clear();

        var pets    = login.user.pets;

        foreach ( var pet in pets )
        {
            var p       = pet.Value;

            PetType petType;
            int petSubType;
            GetLogicPetType( p.type, out petType, out petSubType );

            // The prototype is null when no prototype has the same type and subtype.
            var pData   = new PetData( petType, petSubType, p.currentLevel, GetPetPrototype( petType, petSubType ) );
            allAvailablePets.Add( pData );
            
            if ( p.state == (int)PetState.Active )
                activePets[ petType ] = pData;
        }
    }

    /// <summary>
    /// Swaps in a new login and rebuilds the pets from it. Storage, transport and LoginNew stay as
    /// Init set them.
    /// </summary>
    public void RemapLogin( Login login )
    {
        this.login = login;
        readPets();
        if ( OnRemapLogin != null )
            OnRemapLogin( this, EventArgs.Empty );
    }

    private void Update()
    {
        // Returns at once while energy is at its cap, so the per-frame cost stays small.
        syncEnergy();
    }

    public void OnFacebookLogin()
    {
        // Each call adds 25 diamonds and triggers a save.
        DiamondCount += 25;
        if ( OnFacebookAuth != null )
            OnFacebookAuth( this, EventArgs.Empty );
    }

    /// <summary>
    /// Stores the list and sends the friends' uids to the server. An empty list is stored, but
    /// nothing is sent.
    /// </summary>
    public void SetFriends( List< FriendData > friends )
    {
        this.friends = friends;
        if ( friends.Count > 0 )
        {
            object[] o = new object[ friends.Count ];
            for ( int i = 0; i < o.Length; i++ )
                o[ i ] = friends[ i ].uid;

            transport.SendCommand( "setfriends", o );
        }
    }

    public List< int > GetDefaultDamages()
    {
        return defaultDamages;
    }

    public List< FriendData > GetFriends()
    {
        return friends;
    }
        

    /// <summary>
    /// Handles the server's friend data. Only entries whose uid matches an already known friend are
    /// kept, with name and avatar copied over from the known entry. Known friends absent from the
    /// reply are dropped. The survivors are sorted by levelCurrent, highest first, and rated 1, 2,
    /// 3 and so on in that order. For example, levels 7, 12 and 7 give the level-12 friend rating 1
    /// and the two level-7 friends ratings 2 and 3.
    /// </summary>
    void onFriends( Command cmd )
    {
        if ( friends == null )
            friends = new List< FriendData >();

        var res         = cmd.ReadObject< Dictionary< String, FriendData > >();
        var remainder   = new List< FriendData >();
        
        foreach ( KeyValuePair< String, FriendData > kv in res )
        {
            var fSrv       = kv.Value;
            var friend      = friends.Find( f => f.uid == fSrv.uid );
            if ( friend != null )
            {
                fSrv.Name = friend.Name;
                fSrv.AvatarUrl = friend.AvatarUrl;
                remainder.Add( fSrv );
            }
        }

        friends = remainder;
        friends.Sort( ( FriendData f1, FriendData f2 ) =>
        {
            int u1  = f1.user.levelCurrent;
            int u2  = f2.user.levelCurrent;
            if ( u1 == u2 )
                return 0;
            // Returns 1 when f1 has the lower level, which puts higher levels first. Equal levels
            // keep no guaranteed order.
            return u1 < u2 ? 1 : -1;
        } );

        int rating  = 1;
        for ( int i = 0; i < friends.Count; i++ )
            friends[ i ].Rating  = rating++;

        if ( OnFriendsReceived != null )
            OnFriendsReceived( this, EventArgs.Empty );
    }

    /// <summary>
    /// Parses "type.subtype". For example, "3.2" gives (PetType)3 with subtype 2 and returns true,
    /// and extra segments such as in "3.2.9" are ignored. Null, an empty string or a string without
    /// a dot gives Blue with subtype -1 and returns false. A non-numeric segment makes int.Parse
    /// throw.
    /// </summary>
    public bool GetLogicPetType( String type, out PetType pType, out int pSubType )
    {
        if ( !String.IsNullOrEmpty( type ) )
        {
            var t       = type.Split( new char[] { '.' } );
            if ( t.Length > 1 )
            {
                pType       = (PetType)int.Parse( t[ 0 ] );
                pSubType    = int.Parse( t[ 1 ] );
                return true;
            }
        }
        pType       = PetType.Blue;
        pSubType    = -1;

        return false;
    }

    String getSrvPetType( PetType pType, int pSubType )
    {
        // Builds the inverse of GetLogicPetType's input: type 3 with subtype 2 gives "3.2".
        return ( (int)pType ).ToString() + "." + pSubType.ToString();
    }

    /// <summary>
    /// Scans every prototype linearly and skips those whose type string does not parse. Returns
    /// null when none match or when no collection was given.
    /// </summary>
    public PetPrototype GetPetPrototype( PetType pType, int subType )
    {
        if ( petPrototypes != null )
        {
            foreach ( PetPrototype p in petPrototypes.pets.Values )
            {
                PetType pt;
                int pSubType;
                if ( GetLogicPetType( p.type, out pt, out pSubType ) )
                    if ( pt == pType && pSubType == subType )
                    return p;
            }
        }
        return null;
    }

    public Dictionary< PetType, PetData > GetActivePets()
    {
        return activePets;
    }

    public List< PetData > GetAllAvailablePets()
    {
        return allAvailablePets;
    }
    
    public PetData GetPetData( PetType pType, int petSubType )
    {
        // Returns the first pet with this type and subtype, or null if there is none.
        return allAvailablePets.Find( x => x.PetType == pType && x.PetSubType == petSubType );
    }

    /// <summary>
    /// Replaces the grade of an existing pet, or adds a new one. The pet becomes active only if no
    /// pet of its PetType is active yet. Afterwards the change is mirrored to the server records
    /// and saved.
    /// </summary>
    public void AddPet( PetType pType, int petSubType, int petGrade )
    {
        var pData   = GetPetData( pType, petSubType );
        if ( pData != null )
            pData.PetGrade  = petGrade;
        else
        {
            pData   = new PetData( pType, petSubType, petGrade, GetPetPrototype( pType, petSubType ) );
            allAvailablePets.Add( pData );
        }

        if ( !activePets.ContainsKey( pType ) )
            activePets[ pType ]   = pData;
        updateLoginPetValues();
    }

    public void SetActivePet( PetType pType, int petSubType )
    {
        var pData           = GetPetData( pType, petSubType );
        // Replaces whatever pet was active for this PetType.
        activePets[ pType ] = pData;
        updateLoginPetValues();
    }

    /// <summary>
    /// Mirrors each PetData into a server record matched by its "type.subtype" string. A missing
    /// record is created and keyed by the id of the prototype with the same type string, or by "0"
    /// when there is none. Each record then gets the pet's grade, and it gets Active state only if
    /// this exact instance is the active pet for its type.
    /// </summary>
    void updateLoginPetValues()
    {
        // Iterates a copy, so adding new records to the dictionary below does not disturb the
        // search.
        var pets    = new List< PetServerData >( login.user.pets.Values );
        foreach ( PetData p in allAvailablePets )
        {
            var sp  = pets.Find( s => s.type == getSrvPetType( p.PetType, p.PetSubType ) );
            if ( sp == null )
            {
                sp      = new PetServerData();
                sp.type = getSrvPetType( p.PetType, p.PetSubType );
                String id   = "0";
                foreach ( KeyValuePair< String, PetPrototype > kv in petPrototypes.pets )
                {
                    var t   = kv.Value;
                    if ( t.type == sp.type )
                    {
                        id  = kv.Key;
                        break;
                    }
                }
                login.user.pets.Add( id, sp );
            }
            sp.currentLevel = p.PetGrade;
            sp.state        = activePets.ContainsKey( p.PetType ) && activePets[ p.PetType ] == p ? (int)PetState.Active : (int)PetState.Inactive;
        }

        saveChangedData();
    }

    public GameResult GameResultData { get; set; }

    /// <summary>
    /// Adds the collected amounts through SetMoneyData directly, so OnDiamondsChange is not raised
    /// here. On level-up the level is raised by one and that level's board is loaded. If the board
    /// needs friends and has a price, levelMin moves up to the new level. Everything is saved in a
    /// single write at the end.
    /// </summary>
    public void ReciveGameResult( bool levelUp )
    {
        if ( GameResultData != null )
        {
            login.user.money.SetMoneyData( CurrencyType.GOLD, MoneyGoldCount + GameResultData.collectedGold );
            login.user.money.SetMoneyData( CurrencyType.PLATINA, MoneyPlatinaCount + GameResultData.collectedPlatina );
            login.user.money.SetMoneyData( CurrencyType.EMERALD, DiamondCount + GameResultData.collectedDiamonds );
            login.user.money.SetMoneyData( CurrencyType.KEY, KeysCount + GameResultData.collectedKeys );
        }

        if ( levelUp )
        {
            login.user.levelCurrent++;
            var board   = new BoardData( localDataStorage );
            board.SetBoardData( login.user.levelCurrent, this );
            if ( board.FriendsCount > 0 && board.FriendsPrice > 0 )
            {
                login.user.levelMin = login.user.levelCurrent;
            }
        }
        saveChangedData();
    }

    public void UnblockLevel()
    {
        // Lowers the minimum level by one and saves.
        login.user.levelMin--;
        saveChangedData();
    }

    /// <summary>
    /// Counts friends whose last login lies within timeout seconds of now. For example, with
    /// timeout 300 and now 1000, a lastLogin of 800 counts, since 1100 &gt; 1000, while 700 does
    /// not, since 1000 is not greater.
    /// </summary>
    public int GetOnlineFriendsCount( int timeout )
    {
        if ( friends == null )
            return 0;

        int result = 0;
        long time = CommonConvertUtils.GetEpochTimeSec();
        for ( int i = 0; i < friends.Count; i++ )
        {
            var f   = friends[ i ];
            if ( f.lastLogin + timeout > time )
                result++;
        }
        return result;
    }

    void saveChangedData()
    {
        localDataStorage.Write();
    }

    void localDataStorage_WriteComplete( object sender, EventArgs e )
    {
        if ( OnChange != null )
            OnChange.Invoke( this, EventArgs.Empty );
    }

    public bool HasServerRecord
    {
        // True once the login carries a non-empty uid.
        get{ return !String.IsNullOrEmpty( login.uid ); }
    }

    public bool HasFbAuth
    {
        get{ return !String.IsNullOrEmpty( login.extUid ); }
    }

    public String LoginId
    {
        get{ return login.id; }
    }

    public String LocalUID
    {
        get { return login.localuid; }
    }

    public bool LoginNew
    {
        get;
        // Set only by Init.
        private set;
    }

    public String ExtUID
    {
        get { return login.extUid; }
    }

    public String LoginUID
    {
        get { return login.uid; }
    }

    /// <summary>
    /// This and the rate-app properties below each save on every set.
    /// </summary>
    public DateTime RateAppShowTime
    {
        get { return login.loginDate;}
        set
        {
            login.loginDate = value;
            saveChangedData();
        }
    }

    public DateTime RateAppNextDay
    {
        get { return login.nextDay; }
        set
        {
            login.nextDay = value;
            saveChangedData();
        }
    }

    public int RateAppShowCount
    {
        get { return login.rateFormShowCount; }
        set
        {
            login.rateFormShowCount = value;
            saveChangedData();
        }
    }

    public bool IsShowToday
    {
        get { return login.isRateFormShowToday; }
        set
        {
            login.isRateFormShowToday = value;
            saveChangedData();
        }
    }

    /// <summary>
    /// While energy is below the cap, this holds the epoch second at which the next point becomes
    /// due.
    /// </summary>
    long energyTime
    {
        get { return login.user.energyTime; }
        set { login.user.energyTime = value; }
    }
    public int Energy
    {
        // Reports 0 when no login or user is present.
        get { return login == null || login.user == null ? 0 : login.user.energyCurrent; }
        private set { login.user.energyCurrent = value; }
    }

    /// <summary>
    /// Succeeds only when enough energy is held. If energy was at or above the cap, the countdown
    /// starts now plus ENERGY_RESTORE_TIME. OnEnergyChange fires exactly once: either syncEnergy
    /// raises it after restoring points, or this method raises it. For example, with energy 10 and
    /// cap 10, removing 3 sets the due time 600 s ahead, leaves 7, and syncEnergy finds nothing
    /// due.
    /// </summary>
    internal bool RemoveEnergy( int count )
    {
        if ( Energy >= count )
        {
            if ( Energy >= EnergyMax )
                energyTime          = CommonConvertUtils.GetEpochTimeSec() + ENERGY_RESTORE_TIME;

            setEnergy( Energy - count );
            if ( !syncEnergy() && OnEnergyChange != null )
                OnEnergyChange( this, EventArgs.Empty );
            return true;
        }
        return false;
    }

    /// <summary>
    /// Seconds until the next point. The result is negative when restore time has passed but
    /// syncEnergy has not yet run.
    /// </summary>
    public long EnergyRestoreTime()
    {
        long time   = CommonConvertUtils.GetEpochTimeSec();
        return energyTime - time;
    }

    /// <summary>
    /// Grants every point that has come due, capped at EnergyMax. For example, with energyTime
    /// 1000, time 2300 and restore time 600: duration is 1300 and cnt is 1 + floor(2.17) = 3. With
    /// energy 5 and cap 10 this gives 8, and energyTime moves to 2800, 500 s from now. Reaching the
    /// cap leaves energyTime unchanged.
    /// </summary>
    private bool syncEnergy( long time, long energyRestoreTime )
    {
        if ( Energy >= EnergyMax )
            return false;

        long duration   = ( time - energyTime );
        if ( duration < 0 )
            return false;

        int cnt = 1 + (int)Math.Floor( (double)duration / (double)energyRestoreTime );
        // Clamps the count so energy never passes the cap.
        cnt = Math.Min( EnergyMax - Energy, cnt );
        if ( cnt <= 0 )
            return false;

        Energy  += cnt;
        if ( Energy < EnergyMax )
            energyTime  = energyTime + ( cnt * energyRestoreTime );

        saveChangedData();
        if ( OnEnergyChange != null )
            OnEnergyChange( this, EventArgs.Empty );
        return true;
    }

    public bool syncEnergy()
    {
        if ( Energy >= EnergyMax )
            return false;

        var time            = CommonConvertUtils.GetEpochTimeSec();
        // Returns whether any energy was added; the event is raised inside that overload.
        return syncEnergy( time, ENERGY_RESTORE_TIME );
    }

    public int EnergyMax
    {
        get { return login.user.energyMax; }
        private set { login.user.energyMax = value; }
    }

    /// <summary>
    /// Raising the cap from a full state starts the countdown. For example, energy 10 at cap 10
    /// raised to 15 makes the next point due 600 s from now.
    /// </summary>
    public void SetEnergyMax( int value )
    {
        if ( Energy >= EnergyMax && Energy < value )
            energyTime  = CommonConvertUtils.GetEpochTimeSec() + ENERGY_RESTORE_TIME;

        EnergyMax   = value;
        saveChangedData();
        if ( OnEnergyChange != null )
            OnEnergyChange( this, EventArgs.Empty );
    }

    private void setEnergy( int value )
    {
        Energy  = value;
        // At or above the cap, the due time is pinned to now.
        if ( Energy >= EnergyMax )
            energyTime = CommonConvertUtils.GetEpochTimeSec();

        saveChangedData();
    }

    public void SetEnergy( int value )
    {
        setEnergy( value );
        if ( OnEnergyChange != null )
            OnEnergyChange( this, EventArgs.Empty );
    }

    /// <summary>
    /// Time until energy is full: the wait for the next point plus 600 s for each later point. For
    /// example, energy 7 at cap 10 with the next point in 200 s gives 200 + 2 × 600 = 1400.
    /// </summary>
    public long GetTotalEnergyTime()
    {
        int cnt = EnergyMax - Energy;
        if ( cnt > 0 )
            return EnergyRestoreTime() + ( cnt - 1 ) * ENERGY_RESTORE_TIME;
        return 0;
    }

    public int Language
    {
        get { return login.language; }
        set
        {
            login.language  = value;
            saveChangedData();
        }
    }

    public int CurrentLevel
    {
        get { return login.user.levelCurrent; }
    }

    public int MinLevel
    {
        get { return login.user.levelMin; }
    }

    public int GameDifficult
    {
        get { return login.user.gameDifficult; }
        set
        {
            login.user.gameDifficult = value;
            saveChangedData();
        }
    }

    /// <summary>
    /// These money helpers delegate to the user's Money object. The mutating ones save, and
    /// HasMoney and GetMoneyValue do not.
    /// </summary>
    public void AddMoney( Money m )
    {
        login.user.money.AddMoney( m );
        saveChangedData();
    }

    public bool HasMoney( Money m )
    {
        return login.user.money.HasMoney( m );
    }

    public void RemoveMoney( Money m )
    {
        login.user.money.RemoveMoney( m );
        saveChangedData();
    }

    public int GetMoneyValue( CurrencyType currType )
    {
        return login.user.money.GetMoneyData( currType );
    }

    public void RemoveMoneyByCurrencyType( CurrencyType ctype, int value )
    {
        login.user.money.RemoveMoneyByCurrencyType( ctype, value );
        saveChangedData();
    }

    public int MoneyGoldCount
    {
        get { return login.user.money.GetMoneyData( CurrencyType.GOLD ); }
        set
        {
            login.user.money.SetMoneyData( CurrencyType.GOLD, value );
            saveChangedData();
        }
    }

    public int MoneyPlatinaCount
    {
        get { return login.user.money.GetMoneyData( CurrencyType.PLATINA ); }
        set
        {
            login.user.money.SetMoneyData( CurrencyType.PLATINA, value );
            saveChangedData();
        }
    }

    /// <summary>
    /// The only currency setter that raises an event. Changes made through AddMoney or
    /// ReciveDailyBonus do not raise OnDiamondsChange.
    /// </summary>
    public int DiamondCount
    {
        get { return login.user.money.GetMoneyData( CurrencyType.EMERALD ); }
        set
        {
            login.user.money.SetMoneyData( CurrencyType.EMERALD, value );
            saveChangedData();

            if ( OnDiamondsChange != null )
                OnDiamondsChange( this, new EventArgs() );
        }
    }

    public int KeysCount
    {
        get { return login.user.money.GetMoneyData( CurrencyType.KEY ); }
        set
        {
            login.user.money.SetMoneyData( CurrencyType.KEY, value );
            saveChangedData();
        }
    }

    public bool SoundEnable
    {
        get { return login.sound; }
        set
        {
            login.sound = value;
            saveChangedData();
        }
    }

    public bool MusicEnable
    {
        get { return login.music; }
        set
        {
            login.music = value;
            saveChangedData();
        }
    }

    public bool NotificationEnable
    {
        get { return login.notification; }
        set
        {
            login.notification = value;
            saveChangedData();
        }
    }

    /// <summary>
    /// Reads and writes mapType, in memory only.
    /// </summary>
    public int Setting
    {
        get { return mapType; }
        set { mapType = value; }
    }

    bool inGame;
    /// <summary>
    /// Kept in memory only and never saved.
    /// </summary>
    public bool InGame
    {
        get { return inGame; }
        set { inGame = value; }
    }

    public int LastBonusId
    {
        get { return login.user.lastBonusId; }
    }

    public bool NeverGetBonus
    {
        // A lastBonusId of -1 means no bonus has ever been taken.
        get { return LastBonusId == -1; }
    }

    public bool WaitTutorialBonus
    {
        // True for levels 4 and below.
        get { return CurrentLevel <= 4; }
    }

    public DateTime LastBonusTime
    {
        get { return login.lastBonusTime; }
    }
    
    /// <summary>
    /// Adds the bonus money, records its id and the local time, saves, and then notifies listeners.
    /// </summary>
    public void ReciveDailyBonus( int bonusId, Money m )
    {
        login.user.money.AddMoney( m );
        login.user.lastBonusId = bonusId;
        login.lastBonusTime = DateTime.Now;
        saveChangedData();

        if ( OnDailyBonusStatusChange != null )
            OnDailyBonusStatusChange( this, EventArgs.Empty );
    }

    
}
