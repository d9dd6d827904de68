/*
 * Defines the player entity and two small serializable helpers: timed camera effects and offenses
 * that count down. ShPlayer branches on gameMan.isClient, gameMan.isServer and clPlayer.isMain, so
 * the same methods run the server copy, the local main client and other client copies. Movement
 * pushes the rigidbody toward a speed limit built from the equipable, the stance and carried
 * weight. Vehicles, stances, wearables and equipables swap layers, transforms and spawned child
 * objects. MaintainCrimes ages the offense list each second, and the summed jail time sets the
 * wanted level. Offenses and wearables are packed into network-order byte arrays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// One entry per camera effect, indexed by the effect index. maxTime is the duration in seconds,
/// and expire is the absolute Time.time at which RunEffect stops.
/// </summary>
[System.Serializable]
public class PlayerEffects {
    public float maxTime;
    [NonSerialized]
    public bool active;// whether the camera is playing this effect
    [NonSerialized]
    public float expire;// last time limit or playing session
}

/// <summary>
/// A committed crime and the seconds left before it lapses. gameMan is not serialized and is used
/// only to look up the CrimeType from crimeIndex.
/// </summary>
[System.Serializable]
public class ShOffense {
    GameMan gameMan;
    [SerializeField]
    byte crimeIndex;
    [SerializeField]
    float timeLeft;
    /// <summary>
    /// A new offense starts with its crime type's full time limit.
    /// </summary>
    public ShOffense(GameMan gameMan, byte crimeIndex) {
        this.gameMan = gameMan;
        this.crimeIndex = crimeIndex;
        timeLeft = GetCrime().timeLimit;
    }
    /// <summary>
    /// Used when rebuilding offenses from received bytes, so the sent remaining time is kept.
    /// </summary>
    public ShOffense(GameMan gameMan, byte crimeIndex, float timeLeft) {
        this.gameMan = gameMan;
        this.crimeIndex = crimeIndex;
        this.timeLeft = timeLeft;
    }
    public byte GetCrimeIndex(){
        return crimeIndex;
    }
    public CrimeType GetCrime(){
        return gameMan.GetCrime(crimeIndex);
    }
    public float GetTimeLeft(){
        return timeLeft;
    }
    /// <summary>
    /// Callers pass a negative delta to age the offense; MaintainCrimes removes it once the result
    /// is zero or below.
    /// </summary>
    public void ChangeTimeLeft(float delta){
        timeLeft += delta;
    }
}
public class ShPlayer : ShMovable {

    [SerializeField]
    Transform rotationT;

    public ClPlayer clPlayer;

    public SvPlayer svPlayer;

    public ShPlayerInventory playerInventory;

    [NonSerialized]
    public string username;

    [SerializeField]
    public WearableOptions[] wearableOptions;

    public CapsuleCollider capsule;

    [NonSerialized]
    public StanceType[] stances;

    public bool isEmployer;

    [NonSerialized]
    public bool isPolice;

    [NonSerialized]
    public ShEquipable curEquipable;

    [SerializeField]
    Transform weaponBone;

    [NonSerialized]
    public ShVehicle curVehicle;
    [NonSerialized]
    public Transform curVehicleT;
    [NonSerialized]
    public ShVehicle recentVehicle;
    [NonSerialized]
    public byte seat;

    [NonSerialized]
    public StanceType stance;

    [NonSerialized]
    public float armorLevel;

    public const float useDistance = 8f; 
    public const float actionDistance = 16f;

    [NonSerialized]
    public bool lockedTrade; 

    public Transform originT; // use for font-facing and facing-others calculations

    [NonSerialized]
    public readonly float switchTime = 1f; // time between changing gear and having that gear
    [NonSerialized]
    public bool switching;

    [NonSerialized]
    public int wantedLevel; // calculated by the crime total
    [NonSerialized]
    public int maxWantedLevel = 5;// should be max stars shown

    [NonSerialized]
    public bool admin;

    [SerializeField]
    float jumpVelocity;

    float switchFinishTime;

    [NonSerialized]
    public ShEntity otherEntity; // player that this player is trading, talking, or sentrying with

    [SerializeField]
    float force;
    [SerializeField]
    float drag;

    [SerializeField]
    protected bool black;

    [NonSerialized]
    public ShPlace currentPlace;

    //camera effects for aesthetic purposes
    public PlayerEffects[] effects;
    [NonSerialized]
    public byte currentEffect;

    /// <summary>
    /// One slot per WearableType name, indexed by (int)wearable.type in SetWearable; slots stay
    /// null until something is worn there.
    /// </summary>
    [NonSerialized]
    public ShWearable[] curWearables = new ShWearable[Enum.GetNames(typeof(WearableType)).Length];
    [NonSerialized]
    public List<ShOffense> offenses = new List<ShOffense>();

    /// <summary>
    /// Consume and RestoreStats loop over stats.Length, so a consumable's statBoost must have at
    /// least this many entries.
    /// </summary>
    [NonSerialized]
    public float[] stats = new float[4];

    /// <summary>
    /// Builds the stance table in the order stand, crouch, sit, ragdoll, recovering. Stand uses the
    /// capsule's current height and rotationT's current local position. Crouch and sit lower that
    /// position by fixed offsets, and ragdoll and recovering use a zero offset.
    /// </summary>
    public override void Initialize(){
        stances = new StanceType[]{
            new StanceType(StanceIndex.Stand,
                capsule.height,
                rotationT.localPosition, 1f, true, true),
            new StanceType(StanceIndex.Crouch,
                3.0f,//Ducked
                rotationT.localPosition + new Vector3(0f, -1.305f, 0f), 0.6f, true, true),
            new StanceType(StanceIndex.Sit,
                2.2f,
                rotationT.localPosition + new Vector3(0f, -2.05f, 0f), 1f, false, true),
            new StanceType(StanceIndex.Ragdoll,
                2f,
                Vector3.zero, 0f, false, false),
            new StanceType(StanceIndex.Recovering,
                2f,
                Vector3.zero, 0f, false, false)
        };
        // The player starts standing before base initialization runs.
        stance = stances[StanceIndex.Stand];

        base.Initialize();
    }

    /// <summary>
    /// Both checks are false on the server; on a client they split the locally controlled main
    /// player from every other copy.
    /// </summary>
    public bool IsClientMain(){
        return gameMan.isClient && clPlayer.isMain;
    }
    public bool IsClientBot(){
        return gameMan.isClient && !clPlayer.isMain;
    }

    public override Vector3 GetOrigin(){
        return originT.position;
    }

    public override Transform GetRotationT(){
        return rotationT;
    }
    public override Quaternion GetRotation(){
        return rotationT.rotation;
    }
    public override void SetRotation(Quaternion rotation){
        rotationT.rotation = rotation;
    }

    public bool IsBlack(){
        return black;
    }
    /// <summary>
    /// Sums the fine of each current offense; an empty list gives 0.
    /// </summary>
    public int GetFineAmount(){
        int value = 0;
        foreach (ShOffense offense in offenses) {
            value  += offense.GetCrime().fine;
        }
        return value;
    }
    /// <summary>
    /// Keeps yaw on mainT and pitch and roll on rotationT: the body takes rotationT's yaw, then
    /// rotationT's local yaw is zeroed. In a vehicle the yaw is applied as a turn, and SetToVehicle
    /// then snaps the position and realigns to the seat's up axis.
    /// </summary>
    void LateUpdate(){
        if (!IsDead()) {
            if (IsClientMain() && stance.functional) {
                gameMan.mainCamera.GetMouseInput();
            }
            if (curVehicle) {
                mainT.Rotate(new Vector3(0f, rotationT.localEulerAngles.y, 0f));
                SetToVehicle();
            }else{
                mainT.eulerAngles = new Vector3(0f, rotationT.eulerAngles.y, 0f);
            }
            rotationT.localEulerAngles = new Vector3(rotationT.localEulerAngles.x, 0f, rotationT.localEulerAngles.z);
        }
        if (IsClientMain()) { // there has to be an alive main player to do this
            gameMan.mainCamera.HandleCamera();
        }
    }

    /// <summary>
    /// Example: maxSpeed 10 with moveSpeed 0.8 and stance input 0.6 gives 4.8, which slowInput or
    /// fastInput then scales. Carrying more than weightLimit forces the slow factor even in Fast
    /// mode.
    /// </summary>
    public override float GetSpeedLimit(byte mode){
        float value = maxSpeed * curEquipable.moveSpeed;
        value *= stance.input;
        if (mode == MoveMode.Slow || playerInventory.weight > playerInventory.weightLimit) {
            value *= slowInput;
        }else if (mode == MoveMode.Fast) {
            value *= fastInput;
        }
        return value;
    }
    protected override void Move(){
        // Copies that are not simulated here only interpolate rotation between the last two
        // received states. The factor is capped at 1, so it never overshoots the latest state.
        if (!IsPhysicalPlayer()) {
            float elapsedTime = Time.time - clPlayer.latestState.timestamp;
            float interpolationFactor = Mathf.Min(1f, elapsedTime * Network.sendRate * clPlayer.lagFactor); // try to predict a bit in the past
            SetRotation(Quaternion.Slerp(clPlayer.lastState.rotation, clPlayer.latestState.rotation, interpolationFactor));
            return;
        }

        if (IsRealPlayer()) {
            SetPlayerInput();
        }

        // While driving, the vehicle moves the player, so no force goes to the player's body.
        if (IsDriving()) {return;}

        Vector3 velocityChange;

        Vector3 facingForward = mainT.forward; // player orientation forward vector
        Vector3 facingRight = mainT.right; // player orietnation right vector

        float velocityZ = Vector3.Dot(positionRB.velocity, facingForward); // velocity on forward vector
        float velocityX = Vector3.Dot(positionRB.velocity, facingRight); // velocity on right vector

        float currentSpeedLimit = GetSpeedLimit(mode);
        // 0.707 is about 1/sqrt(2), so each axis limit shrinks and the combined diagonal speed
        // stays near the straight-line limit.
        if (input.y != 0f && input.x != 0f) { // limit speed in diagonal directions
            currentSpeedLimit *= 0.707f;
        }

        //Forward
        if (input.y > 0f) { 
            // The push is proportional to the gap between the limit and the current forward speed.
            // For example, limit 5, speed 2 and input 1 give force*3 forward, falling to zero at
            // the limit.
            velocityChange = (input.y * force * facingForward * ( currentSpeedLimit - velocityZ));
        //Backward
        }else if (input.y < 0) {
            // Backward aims at -limit: with limit 5, speed 0 and input -1 the change is force*(-5)
            // along forward, pushing the player back.
            velocityChange = (-input.y * force * facingForward * (-currentSpeedLimit - velocityZ));
        //Slow Down
        }else {
            // With no forward input, drag opposes the current forward speed and pulls it toward
            // zero.
            velocityChange = -velocityZ * drag * facingForward;
        }
        //Sideways
        if (input.x > 0f) {
            velocityChange += (input.x * force * facingRight * (currentSpeedLimit - velocityX)); // (target direction * magnitude * gearForceDirection * (speedLimit - velocityX)
        }else if (input.x < 0f) {
            // input.x is negative here, so the subtraction mirrors the backward case and drives
            // toward -limit along the right axis.
            velocityChange -= (input.x * force * facingRight * (-currentSpeedLimit - velocityX));
        }else {
            velocityChange -= velocityX * drag * facingRight;
        }
        // Acceleration mode ignores the rigidbody's mass, so the same change applies at any mass.
        positionRB.AddForce(velocityChange, ForceMode.Acceleration);
    }
    /// <summary>
    /// Packs 5 bytes per offense: the crime index byte, then the remaining time as a 4-byte float
    /// in network order. Two offenses give 10 bytes.
    /// </summary>
    public byte[] SerializeOffenses(){
        byte[] encodedOffenses = new byte[offenses.Count * (sizeof(byte) + sizeof(float))];
        int index = 0;
        foreach (ShOffense offense in offenses) {
            encodedOffenses[index] = offense.GetCrimeIndex();
            index += sizeof(byte);
            NetMan.NetworkOrder(BitConverter.GetBytes(offense.GetTimeLeft())).CopyTo(encodedOffenses, index);
            index += sizeof(float);
        }
        return encodedOffenses;
    }
    /// <summary>
    /// Replaces the whole list; a null array leaves it empty.
    /// </summary>
    public void DeserializeOffenses(byte[] offenseArray){
        offenses.Clear();
        if (offenseArray == null) {return;}
        byte[] timeBytes = new byte[sizeof(float)];
        // The inner a += 1 and the loop's a += 4 together move 5 bytes per record, matching the
        // layout of SerializeOffenses.
        for (int a = 0; a < offenseArray.Length; a += sizeof(float)) {
            byte crimeIndex = offenseArray[a];
            a += sizeof(byte);
            Array.ConstrainedCopy(offenseArray, a, timeBytes, 0, sizeof(float));
            float timeLeft = BitConverter.ToSingle(NetMan.NetworkOrder(timeBytes), 0);
            offenses.Add(new ShOffense(gameMan, crimeIndex, timeLeft));
        }
        if (IsClientMain()) {
            UpdateWantedLevel();
        }
    }
    /// <summary>
    /// Does nothing when there are no offenses, so the client message appears only when something
    /// was cleared.
    /// </summary>
    public void ClearCrimes(){
        if (offenses.Count > 0) {
            offenses.Clear();
            if (gameMan.isClient) {
                UpdateWantedLevel();
                clPlayer.UI.ShowGameMessage("Your crimes are cleared");
            }
        }
    }

    /// <summary>
    /// Writes each slot's item index as 2 network-order bytes in slot order, so the array is twice
    /// the number of slots.
    /// </summary>
    public byte[] SerializeWearables(){
        byte[] serializedShorts = new byte[curWearables.Length * sizeof(short)];
        int index = 0;
        foreach (ShItem item in curWearables) {
            NetMan.NetworkOrder(BitConverter.GetBytes(item.index)).CopyTo(serializedShorts, index);
            index += sizeof(short);
        }
        return serializedShorts;
    }
    /// <summary>
    /// Reads 2 bytes per entry and passes each index to SetWearable. SetWearable places the item in
    /// the slot for its own type, not by its position in the array.
    /// </summary>
    public void DeserializeWearables(byte[] wearableArray){
        byte[] indexBytes = new byte[sizeof(short)];
        for (int a = 0; a < wearableArray.Length; a += sizeof(short)) {
            Array.ConstrainedCopy(wearableArray, a, indexBytes, 0, sizeof(short));
            short itemIndex = BitConverter.ToInt16(NetMan.NetworkOrder(indexBytes), 0);
            SetWearable(itemIndex);
        }
    }

    //check vehicle properties from here
    public bool IsDriving(){
        if (curVehicle) {
            return curVehicle.riders[Seat.Driver] == this;
        }
        return false;
    }
    /// <summary>
    /// True for any seat other than the driver's; on foot both this and IsDriving are false.
    /// </summary>
    public bool IsPassenger(){
        if (curVehicle) {
            return curVehicle.riders[Seat.Driver] != this;
        }
        return false;
    }

    //check jail-relative properties here
    public bool InJailRange(){
        return Vector3.Distance(GetPosition(), gameMan.jail.GetPosition()) < 100f;
    }
    public void ShSendToJail(){
        ClearCrimes();
        playerInventory.RemoveIllegalItems();
    }
    //set the equipable object in the player's main hand, destroy old game object, and trigger equipping coroutine
    public void SetEquipable(short equipableIndex){
        // The old held object is destroyed. The new prefab is spawned under weaponBone with its
        // local transform kept, and the switch timer restarts.
        if (curEquipable) {
            Destroy(curEquipable.gameObject);
        }
        GameObject equipableObject = Instantiate(gameMan.entityMan.GetEntity(equipableIndex).gameObject, weaponBone, false);
        curEquipable = equipableObject.GetComponent<ShEquipable>();
        curEquipable.InitializeOnPlayer(this);

        StartCoroutine(SetEquipableFinish());
    }

    /// <summary>
    /// Adds the protection of the filled slots among the first eight and caps the sum at maxStat.
    /// </summary>
    public void RecalculateArmor(){
        armorLevel = 0;
        for (int a = 0; a <= 7; a++) {
            if (curWearables[a]) {
                armorLevel += curWearables[a].protection;
            }
        }
        armorLevel = Mathf.Min(maxStat, armorLevel);
    }
    /// <summary>
    /// Each wearable type has a single slot: the instance already there is destroyed before a copy
    /// of the new wearable is spawned under mainT.
    /// </summary>
    public void SetWearable(short wearableIndex){
        ShWearable wearable = gameMan.entityMan.GetEntity<ShWearable>(wearableIndex);
        int index = (int)wearable.type;
        if (curWearables[index]) {
            Destroy(curWearables[index].gameObject);
        }
        GameObject wearableObject = Instantiate(wearable.gameObject, mainT, false);
        curWearables[index] = wearableObject.GetComponent<ShWearable>();
        curWearables[index].InitializeOnPlayer(this);
    }

    /// <summary>
    /// Returns true only when the held item is usable and CanUse allowed the use.
    /// </summary>
    public bool Fire(){
        if (curEquipable) {
            ShUsable usable = curEquipable as ShUsable;
            if (usable && usable.CanUse()) {
                usable.Use();
                return true;
            }
        }
        return false;
    }

    // For considering where the input comes from: client, server, network
    public void Consume(short index){
        // Nothing happens unless the item is held and is a consumable. A client only sends a
        // request to the server. The server removes one, heals, applies each stat boost, and for
        // illegal items adds addiction and starts the intoxication effect.
        if (!playerInventory.HasItem(index)) {return;}
        ShConsumable consumable = gameMan.entityMan.GetEntity<ShConsumable>(index);
        if (!consumable) {return;}
        if (gameMan.isClient) {
            clPlayer.netMan.SendToServer(Channel.Reliable, SvPacket.Consume, index);
        }else{
            playerInventory.TransferItem(DeltaInv.RemoveFromMe, index, 1, true);

            if (consumable.healthBoost > 0) {
                svPlayer.Heal(consumable.healthBoost);
            }
            for (int a = 0; a < stats.Length; a ++) {
                svPlayer.UpdateStat((byte)a, consumable.statBoost[a]);
            }
            if (consumable.illegal) {
                svPlayer.DeltaAddiction(0.08f);
                StartEffect(EffectIndex.Intoxicated);// marijuana effect
            }
        }
    }

    /// <summary>
    /// On the server the effect is also sent to the player's own client; the effect then runs
    /// locally in both cases.
    /// </summary>
    public void StartEffect(byte effectIndex){
        if (gameMan.isServer) { // detect when server sees player of effect
            svPlayer.SendToSelf(Channel.Reliable, ClPacket.Effect, effectIndex);
        }
        currentEffect = effectIndex;
        StartCoroutine(RunEffect());
    }
    /// <summary>
    /// Each call pushes expire out to now plus maxTime. If the effect is already active, the
    /// running loop just sees the later expire, so repeated calls extend the effect instead of
    /// stacking coroutines. The loop checks once a second and also ends on death.
    /// </summary>
    IEnumerator RunEffect() {
        effects[currentEffect].expire = Time.time + effects[currentEffect].maxTime;
        if (effects[currentEffect].active) {// prevent infinite coroutine buildup
            yield break;
        }
        effects[currentEffect].active = true;
        if (gameMan.isClient) {
            gameMan.mainCamera.StartCameraEffects(currentEffect);
        }
        while (Time.time < effects[currentEffect].expire && !IsDead()) {
            yield return new WaitForSeconds(1f);
        }
        effects[currentEffect].active = false;
    }

    //equipable-based calculations
    public bool IsHandcuffed(){
        // All four checks compare curEquipable's index with the game's arrest, restraint or
        // surrender item, so curEquipable must be set.
        return (curEquipable.index == gameMan.arrested.index || curEquipable.index == gameMan.restrained.index);
    }
    public bool IsArrested(){
        return (curEquipable.index == gameMan.arrested.index);
    }
    public bool IsRestrained(){
        return (curEquipable.index == gameMan.restrained.index);
    }
    public bool IsSurrendered(){
        return (curEquipable.index == gameMan.surrender.index);
    }

    protected override void GetMainColliders(){
        base.GetMainColliders();
        
        // The colliders on rotationT are appended after the base ones, so SetStance,
        // SetOnlyRaycastLayer and SetCollidersEnabled reach them too.
        colliders = colliders.Concat(rotationT.GetComponents<Collider>()).ToArray(); // add head collider to main list
    }

    /// <summary>
    /// On the client, only the main player clears effects, menus and unworn items and turns off its
    /// camera, but every copy becomes a ragdoll. The server resets AI state for server-side
    /// players, sends the respawn timer and drops a briefcase.
    /// </summary>
    public override void ShDie(){ // server code
        SetCollidersEnabled(false);
        if (gameMan.isClient) {
            if (clPlayer.isMain) {
                foreach (PlayerEffects effect in effects) {
                    effect.active = false;
                }
                gameMan.mainCamera.ClearEffects();
                clPlayer.UI.CloseCurrentMenu();
                clPlayer.UI.DestroyActionMenu();
                clPlayer.deathSound.Play();
                playerInventory.RemoveUnwornItems();
                gameMan.mainCamera.SetCamera(false);
            }
            clPlayer.SetRagdoll(true);
        }else{
            foreach (PlayerEffects effect in effects) {
                effect.active = false;
            }
            if (svPlayer.IsServerside()) {
                svPlayer.SetState(StateIndex.Null);
            }
            svPlayer.SendToSelf(Channel.Reliable, ClPacket.Timer, svPlayer.respawnDelay);

            ShEntity briefcase = gameMan.svNetMan.AddNewEntity(gameMan.GetRandomBriefcase(), GetParent(), GetPosition(), mainT.rotation, false, false);

            foreach (KeyValuePair<short, ShInventoryItem> item in playerInventory.myItems) {
                // Each shown item has an 80% chance to drop, at 5% to 30% of its count rounded up.
                // For example, 10 at a rate of 0.07 gives 0.7, which rounds up to 1.
                if (item.Value.item.clItem.showInventory && UnityEngine.Random.value < 0.8f) {
                    ShInventoryItem newItem = new ShInventoryItem(item.Value.item, Mathf.CeilToInt(item.Value.count * UnityEngine.Random.Range(0.05f, 0.3f)));
                    briefcase.inventory.myItems.Add(item.Key, newItem);
                }
            }

            playerInventory.RemoveUnwornItems();
        }

        base.ShDie();
    }

    public void SetStance(byte stanceIndex){
        stance = stances[stanceIndex];
        // The head collider follows stance.functional, and the capsule is resized through
        // CapsuleHeight so its center moves too.
        colliders[HitboxIndex.Head].enabled = stance.functional; // head collider observes stance regulations
        
        GetRotationT().localPosition = stance.offset;
        CapsuleHeight(stance.capsuleHeight);
    }
    
    public void SetToVehicle(){
        // Snaps to the seat and keeps the player's heading projected onto the seat's plane, with
        // the seat's up as up.
        mainT.position = curVehicleT.position;
        mainT.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(mainT.forward, curVehicleT.up), curVehicleT.up);
    }
    // Server code, however ClPlayer calls this to foretell what the server will do
    public void EnterVehicle(ShVehicle car, byte enterSeat){
        // Taking the driver seat resets the car's inputs and releases its parking brake; on the
        // main client it also turns on the car's real physics.
        car.riders[enterSeat] = this;
        if (enterSeat == Seat.Driver) { // this player is the driver
            car.ResetInputs();
            car.ParkingBrake(false);
            if (gameMan.isClient && clPlayer.isMain) {
                car.clVehicle.RealPhysicsActive(true);
            }
        }

        // While riding, the colliders switch layer and the rigidbody turns kinematic, so
        // SetToVehicle can place the player without physics pushing back.
        SetOnlyRaycastLayer(true);
        ResetInputs();
        curVehicle = car;
        recentVehicle = car;
        seat = enterSeat;

        curVehicleT = car.seats[seat];
        SetToVehicle();
    }
    public void SetOnlyRaycastLayer(bool setting){
        int nextLayer;
        // Passing true selects one fixed layer. Passing false selects a layer by whether this is
        // the main client. The rigidbody's kinematic flag always matches the setting.
        if (setting) {
            nextLayer = 8;
        }else if (IsClientMain()) {
            nextLayer = 2;
        }else {
            nextLayer = 9;
        }
        foreach (Collider collider in colliders) {
            collider.gameObject.layer = nextLayer;
        }
        positionRB.isKinematic = setting;
    }
    // Server code, however ClPlayer calls this to foretell what the server will do
    public void ExitVehicle(){
        // When the driver leaves, the car's inputs reset and its parking brake is set. The seat is
        // freed before the player is moved beside it.
        if (seat == Seat.Driver) { // this player is the driver
            curVehicle.ResetInputs();
            curVehicle.ParkingBrake(true);
            if (IsClientMain()) {
                curVehicle.clVehicle.RealPhysicsActive(false);
            }
        }

        ResetInputs();
        curVehicle.riders[seat] = null;

        Vector3 exitPosition = curVehicleT.position;
        // Example: seats 0 and 2 place the player exitOffsetScale units to the seat's left, and
        // seats 1 and 3 to its right.
        if (seat % 2 == 0) {// even seats exit to left
            exitPosition -= curVehicleT.right * curVehicle.exitOffsetScale;
        }else {// odd seats exit to right
            exitPosition += curVehicleT.right * curVehicle.exitOffsetScale;
        }
        SetPosition(exitPosition);

        SetOnlyRaycastLayer(false);

        // The references are cleared last because the steps above still read curVehicle and
        // curVehicleT.
        curVehicle = null;
        curVehicleT = null;
    }

    public void Jump(){
        // Adds jumpVelocity to the current vertical speed rather than replacing it.
        positionRB.velocity = new Vector3(positionRB.velocity.x, positionRB.velocity.y + jumpVelocity, positionRB.velocity.z);
    }

    #region Trading
    /// <summary>
    /// On success this player receives the other side's offered items; on failure its own offered
    /// items come back. Only the server clears the confirmation and the partner, but the trade lock
    /// is released on every instance.
    /// </summary>
    public void FinishTrade(bool good){
        if (good) {
            foreach (ShInventoryItem newItem in otherEntity.inventory.tradeItems.Values) {
                playerInventory.TransferItem(DeltaInv.AddToMe, newItem.item.index, newItem.count, false);
            }
        }else{
            foreach (ShInventoryItem yourItem in playerInventory.tradeItems.Values) {
                playerInventory.TransferItem(DeltaInv.AddToMe, yourItem.item.index, yourItem.count, false);
            }
        }
        if (gameMan.isServer) {
            svPlayer.tradeConfirmed = false;
            otherEntity = null;
        }
        lockedTrade = false;
    }
    #endregion

    /// <summary>
    /// Coroutines stop when the object is disabled, which would leave these flags set. Resetting
    /// them here lets SetEquipableFinish and RunEffect start again.
    /// </summary>
    protected void OnEnable(){
        switching = false;
        foreach (PlayerEffects effect in effects) {
            effect.active = false;
        }
    }
    // Height management
    public void CapsuleHeight(float height){
        capsule.height = height;
        // The center sits at half the height, so the capsule's bottom stays at the local origin;
        // height 3 gives a center of 1.5.
        capsule.center = new Vector3(0f, capsule.height * 0.5f, 0f);
    }

    /// <summary>
    /// Each call moves the finish time to now plus switchTime. A loop already running sees the new
    /// time, so only one loop runs, and quick switches lengthen the delay.
    /// </summary>
    public IEnumerator SetEquipableFinish(){
        switchFinishTime = Time.time + switchTime;
        if (switching) {
            yield break;
        }
        switching = true;
        while (Time.time < switchFinishTime) {
            yield return new WaitForFixedUpdate();
        }
        switching = false;
        if (IsClientMain()) {
            clPlayer.equipSound.Play();
        }
    }

    public override void CleanUp(){
        base.CleanUp();
        // Leaving the vehicle first frees the rider slot. On the server the AI state is exited and
        // inventory viewing stops.
        if (curVehicle) {
            ExitVehicle();
        }
        if (gameMan.isServer) { // set vars to default
            if (svPlayer.currentState != null) {
                svPlayer.currentState.ExitState();
            }
            svPlayer.SvStopInventory();
        }
    }
    // Server Spawn doesn't call this (ensuring respawn doesn't clear inventory)
    public override void Reset(Vector3 position, Quaternion rotation){ // server & client code
        base.Reset(position, rotation);
        // On the client, the main player leaves any place, and a stand stance is requested through
        // clPlayer. The server frees the place, clears the jailed flag and stands directly.
        if (gameMan.isClient) {
            if (clPlayer.isMain && currentPlace) {
                clPlayer.ClExitPlace();
            }
            StartCoroutine(clPlayer.ClSetStance(StanceIndex.Stand));
        }else{
            if (currentPlace) {
                svPlayer.NullPlace();
            }
            svPlayer.jailed = false;
            SetStance(StanceIndex.Stand);
        }
    }

    public override void RestoreStats(){// server code and client main
        base.RestoreStats();
        // The server fills both stats and lastStats with maxStat; the main client only redraws its
        // HUD bars.
        if (gameMan.isServer) { // Players will not have this component
            for (int a = 0; a < stats.Length; a ++) {
                stats[a] = maxStat;
                svPlayer.lastStats[a] = maxStat;
            }
        }else if (IsClientMain()) { // ClPlayer will not have this component
            for (int a = 0; a < stats.Length; a ++) {
                clPlayer.UI.HUD.UpdateStat((byte)a, maxStat);
            }
        }
    }
    public override void Spawn(Vector3 position, Quaternion rotation){ // server & client code
        base.Spawn(position, rotation);
        // Both sides re-enable colliders and restore normal physics. The main client resets its
        // equipable slots to hands and starts its update, name and crime loops. The server equips
        // hands, clears crimes, and starts AI coroutines for server-side players or stat updates
        // for others.
        SetCollidersEnabled(true);
        SetOnlyRaycastLayer(false);
        isPolice = false;
        if (gameMan.isClient) {
            clPlayer.ClSetEquipable(gameMan.hands.index);
            if (clPlayer.isMain) {// clear week-old data at new spawn
                ClearCrimes(); // PlayerState calls this on server, respawn will set to client
                for (int a = 0; a < clPlayer.equipable.Length; a ++) {
                    clPlayer.equipable[a] = gameMan.hands;
                }
                clPlayer.UI.HUD.UpdateHUDAll();
                StartCoroutine(clPlayer.SendUpdatesToServer());
                StartCoroutine(clPlayer.CheckName());
                StartCoroutine(MaintainCrimes());
                gameMan.mainCamera.SetCamera(true);
            }
            clPlayer.SetRagdoll(false);
        }else{ // server only
            SetEquipable(gameMan.hands.index);
            ClearCrimes();
            if (svPlayer.targetVehicle) {
                svPlayer.SvEnterVehicle(svPlayer.targetVehicle, Seat.Driver);
            }
            if (svPlayer.IsServerside()) {
                if (svPlayer.spawnType == SpawnType.Police) {
                    svPlayer.SvSetJob(true, false);// server code only, triggers updates and sends data
                    inventory.UpdateDefaultItems();
                    StartCoroutine(svPlayer.CheckCriminals());
                }else if (svPlayer.spawnType == SpawnType.Criminal) {// will eventually go out of scope
                    StartCoroutine(svPlayer.CheckVictims());
                }
                svPlayer.ResetAI();
                StartCoroutine(svPlayer.RunState());
            }else{
                StartCoroutine(svPlayer.UpdateStats());
            }
            StartCoroutine(MaintainCrimes());
        }
    }

    /// <summary>
    /// Ages each offense by one second per tick, and no time passes while handcuffed. The list is
    /// walked backwards so RemoveAt doesn't skip the next entry. The loop ends on death.
    /// </summary>
    public IEnumerator MaintainCrimes(){
        float delay = 1f;
        while (!IsDead()) {
            for (int a = offenses.Count - 1; a > -1; a --) {
                if (!IsHandcuffed()) {
                    offenses[a].ChangeTimeLeft(-delay);
                    if (offenses[a].GetTimeLeft() <= 0) {
                        offenses.RemoveAt(a);
                        UpdateWantedLevel();
                    }
                }
            }
            yield return new WaitForSeconds(delay);
        }
    }
    public void UpdateWantedLevel(params object[] args){// update the wanted level on each instance
        // Every 180 seconds of summed jail time adds a star, rounded up and capped at
        // maxWantedLevel: 400 gives 2.22, so 3. On the main client the HUD and any open crime menu
        // for this player refresh, and args are passed to Refill.
        float sumJailtime = 0f;
        foreach (ShOffense offense in offenses) {
            sumJailtime += offense.GetCrime().jailtime;
        }
        wantedLevel = Mathf.CeilToInt(Mathf.Min(sumJailtime / 180f, maxWantedLevel));
        if (IsClientMain()) {
            gameMan.UI.HUD.UpdateWantedStars();
            if (gameMan.UI.currentMenu) {
                CrimeMenu crimeMenu = gameMan.UI.currentMenu as CrimeMenu;
                if (crimeMenu && crimeMenu.player == this){
                    crimeMenu.Refill(args);
                }
            }
        }
    }

    /// <summary>
    /// Both overloads add an offense, then notify and recompute the wanted level. The first uses
    /// the crime's full time limit; the second uses a given remaining time.
    /// </summary>
    public void AddCrime(byte crimeIndex){
        offenses.Add(new ShOffense(gameMan, crimeIndex));
        AddedCrime(crimeIndex);
    }
    public void AddCrime(byte crimeIndex, float timeLeft){
        offenses.Add(new ShOffense(gameMan, crimeIndex, timeLeft));
        AddedCrime(crimeIndex);
    }
    void AddedCrime(byte crimeIndex){
        if (gameMan.isClient) {
            clPlayer.UI.ShowGameMessage("Committed Crime: " + gameMan.GetCrime(crimeIndex).crimeName);
        }
        UpdateWantedLevel(crimeIndex);
    }

    #region Movable
    public override byte StanceByte(){
        return (byte) stance.index;
    }
    public override ShMovable ActiveMovable(){
        // Returns the vehicle while riding in any seat; otherwise returns this player.
        if (curVehicle) {
            return curVehicle;
        }
        return this;
    }
    public override ShMovable Controlled(){
        // A driver controls the vehicle, a passenger controls nothing, and a player on foot
        // controls itself.
        if (IsDriving()) {
            return curVehicle;
        }else if (IsPassenger()) {
            return null;
        }else {
            return this;
        }
    }
    public override ShPlayer Controller(){
        return this;
    }
    #endregion

    public bool IsRealPlayer(){
        // True on the server for players that are not server-side, and on the client only for the
        // main player. Move reads fresh input only for these.
        return (gameMan.isServer && !svPlayer.IsServerside()) || (gameMan.isClient && clPlayer.isMain); 
    }
    public bool IsPhysicalPlayer(){// both Server and Client Main; client not main reads input from NetMan
        // Other client copies return false, so Move only interpolates their rotation.
        return (gameMan.isServer || clPlayer.isMain);
    }
}
