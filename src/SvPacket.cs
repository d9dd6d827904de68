/// <summary>
/// Assigns each named message its own byte code, consecutive from 0x00 to 0x40, spanning
/// registration and login, inventory transfers, trades, combat, vehicles, policing actions, ATM
/// deposits and withdrawals, chat, kicks and bans, stances, places, voice and voting. These codes
/// overlap ClPacket's, so the same byte names different messages in each table, and a reader must
/// know which table applies. Being constants, they are compiled into every user.
/// </summary>
public static class SvPacket
{
    public const byte
        Register = 0x00, Login = 0x01, SetWearable = 0x02, Fire = 0x03, TransferView = 0x04,
        TransferSearch = 0x05, TransferShop = 0x06, TransferTrade = 0x07, View = 0x08, Rob = 0x09,
        Collect = 0x0A, StopInventory = 0x0B, Drop = 0x0C, TradeRequest = 0x0D, FinalizeTrade = 0x0E,
        ConfirmTrade = 0x0F, GetItemValue = 0x10, CheckHit = 0x11, Reload = 0x12, ExitVehicle = 0x13,
        Drive = 0x14, Passenger = 0x15, SetVehicle = 0x16, BuyEntity = 0x17, GetEntityValue = 0x18,
        StealVehicle = 0x19, HandsUp = 0x1A, ShowCrimes = 0x1B, Search = 0x1C, Shop = 0x1D,
        GetJob = 0x1E, QuitJob = 0x1F, Restrain = 0x20, Unrestrain = 0x21, Free = 0x22,
        Ticket = 0x23, BombDoor = 0x24, UpdateInput = 0x25, UpdateMovable = 0x26, UpdateRotation = 0x27,
        Jump = 0x28, PlaceInCar = 0x29, RemoveFromCar = 0x2A, PlaceInJail = 0x2B, AccessATM = 0x2C,
        Deposit = 0x2D, Withdraw = 0x2E, LocalMessage = 0x2F, GlobalMessage = 0x30, Repair = 0x31,
        Process = 0x32, SetSiren = 0x33, TrySetEquipable = 0x34, KickPlayer = 0x35,
        BanPlayer = 0x36, Consume = 0x37, DrugTest = 0x38, Suicide = 0x39, Stance = 0x3A,
        EnterPlace = 0x3B, ExitPlace = 0x3C, VoiceChat = 0x3D, Timescale = 0x3E, StartVote = 0x3F, VoteYes = 0x40;
}
