/// <summary>
/// Assigns each named message its own byte code, consecutive from 0x00 to 0x42, covering voice,
/// time, entity lifecycle, doors, inventory and trade, combat, vehicles, crimes and jail, ATM
/// balances, chat, timers, votes, missions and stats. Because these are constants, their values are
/// compiled into whatever code reads them, so renumbering one means rebuilding every user, and any
/// peer decoding these messages must use the same table. Every code fits in a single byte, leaving
/// room up to 0xFF.
/// </summary>
public static class ClPacket
{
    public const byte VoiceChat = 0x00, UpdateTime = 0x01, AddEntity = 0x02, DestroyEntity = 0x03,
        DeactivateEntity = 0x04, ActivateEntity = 0x05, SetDoor = 0x06, UpdateSmooth = 0x07,
        GetJob = 0x08, LoseJob = 0x09, GameMessage = 0x0A, TransferItem = 0x0B, View = 0x0C,
        Searching = 0x0D, Shopping = 0x0E, ShowTradeInventory = 0x0F, ShowSearchedInventory = 0x10,
        SetEquipable = 0x11, SetWearable = 0x12, OtherConfirmed = 0x13, SelfFinalized = 0x14,
        OtherFinalized = 0x15, FinishTrade = 0x16, UpdateShopValue = 0x17, Fire = 0x18,
        EnterVehicle = 0x19, ExitVehicle = 0x1A, VehicleState = 0x1B, Owner = 0x1C,
        UpdateHealth = 0x1D, HandsUp = 0x1E, ShowCrimes = 0x1F, DestroyMenu = 0x20,
        ClearCrimes = 0x21, AddCrime = 0x22, SetAdmin = 0x23, Spawn = 0x24, Effect = 0x25,
        UpdateHard = 0x26, Jail = 0x27, ShowATMMenu = 0x28, UpdateBalance = 0x29,
        GlobalChatMessage = 0x2A, LocalChatMessage = 0x2B, Reload = 0x2C, Timer = 0x2D,
        StopTimer = 0x2E, Repair = 0x2F, SetSiren = 0x30, FailPassword = 0x31, ServerInfo = 0x32,
        JailScores = 0x33, Jump = 0x34, Stance = 0x35, EnterPlace = 0x36, ExitPlace = 0x37,
        SerializedItems = 0x38, SerializedWearables = 0x39, SerializedOffenses = 0x3A,
        Timescale = 0x3B, StartVote = 0x3C, VoteUpdate = 0x3D, StartMission = 0x3E,
        EndMission = 0x3F, CounterUpdate = 0x40, Reset = 0x41, Stat = 0x42;
}
