/*
 * Runs the client side of networking over the low-level NetworkTransport API. StartClientNetwork
 * opens one host socket, connects to the master and starts ClientLoop, a coroutine that handles
 * every pending transport event each frame and yields only when the queue reports Nothing. The
 * master's reply goes to ReadServers, which opens a short-lived connection to every listed server;
 * each connect that completes is timed, closed and added to the server menu. Data from the game
 * server goes to HandlePacket, which reads the shared reader field in the exact order the server
 * wrote each packet and applies it to entities, the local player and the UI.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The client's network manager: the server list from the master, its connection to a server, the
/// local player and the world as the server sends it.
/// </summary>
public class ClNetMan : NetMan
{
    /// <summary>
    /// Receives the server's time updates in HandlePacket.
    /// </summary>
    public World world;

    [NonSerialized]
    public ShPlayer myPlayer;
    [NonSerialized]
    public int connection;

    /// <summary>
    /// Compared against in ClientLoop so that data from the master is parsed as a server list and
    /// not as a game packet.
    /// </summary>
    private int masterConnection;
    /// <summary>
    /// Servers being pinged by their connection; the ping holds the start time until the connect.
    /// </summary>
    private Dictionary<int, ServerInfo> pings = new Dictionary<int, ServerInfo>();

    public void StartClientNetwork()
    {
        // Removes the server-side manager from this object so only the client side uses the
        // network.
        Destroy(GetComponent<SvNetMan>());
        InitializeNetwork();
        // One host socket is shared by the master, ping and game-server connections; every later
        // Connect, Send and ReceiveFromHost goes through it.
        host = StartHost(64, 0);
        // Connecting is asynchronous: the master is asked for its list only when ClientLoop sees
        // this connection's ConnectEvent.
        masterConnection = NetworkTransport.Connect(host, gameMan.masterAddress, gameMan.masterPort, 0, out rError);
        gameMan.UI.OpenMenu(gameMan.UI.serverMenu);
        // The loop must run for any connect or data event to be handled.
        StartCoroutine(ClientLoop());
    }

    /// <summary>
    /// The address is "host:port".
    /// </summary>
    private int Connect(string address)
    {
        // For "host:6000", parts[0] is "host" and the port parses to 6000; an address without a
        // colon leaves one part, so parts[1] throws, and a non-numeric port makes int.Parse throw.
        string[] parts = address.Split(':');
        // Returns the new connection ID at once; success or failure shows up later as a
        // ConnectEvent or DisconnectEvent in ClientLoop.
        return NetworkTransport.Connect(host, parts[0], int.Parse(parts[1]), 0, out rError);
    }

    public void ConnectToServer(string address)
    {
        // Replaces the game-server connection ID; the login menu opens only when this connection's
        // ConnectEvent arrives.
        connection = Connect(address);
    }

    public void Register(string username, string password)
    {
        // Sends the version, a zero byte, the credentials and a zero-filled array with one byte
        // per wearable option of the first skin prefab, in that order.
        SendToServer(Channel.Reliable, SvPacket.Register, gameMan.version, (byte)0, username, password, new byte[gameMan.skinPrefabs[0].GetComponent<ShPlayer>().wearableOptions.Length]);
    }

    public void Login(string username, string password)
    {
        // Carries only the version and credentials, without Register's extra byte and array.
        SendToServer(Channel.Reliable, SvPacket.Login, gameMan.version, username, password);
    }

    public void SendToServer(int channel, byte packet, params object[] args)
    {
        Send(connection, channel, packet, args);
    }

    private void Send(int to, int channel, byte packet, params object[] args)
    {
        // The writer and buffer are shared by every send, so the writer is rewound to the start
        // before each packet is built.
        writer.SeekZero();
        // The packet code always comes first; receivers read it before anything else, as
        // ClientLoop does with reader.ReadByte.
        writer.Write(packet);
        foreach (object obj in args)
        {
            // Arguments are written in the order given, so their order and types make up the
            // packet layout the receiver must read back.
            WriteObject(obj);
        }
        // Only writer.Position bytes of the buffer go out: the code byte plus the arguments just
        // written.
        NetworkTransport.Send(host, to, channel, buffer, writer.Position, out rError);
    }

    private IEnumerator ClientLoop()
    {
        // Never exits; it yields only on Nothing, so all queued events are handled within one
        // frame before it waits for the next.
        while (true)
        {
            // Fills the shared buffer and the r* fields with the next event from any connection on
            // the host.
            rData = NetworkTransport.ReceiveFromHost(host, out rConnection, out rChannel, buffer, buffer.Length, out rDataSize, out rError);
            ServerInfo server;
            switch (rData)
            {
                case NetworkEventType.ConnectEvent:
                    // A connect can come from the master, the game server or a ping in pings; a
                    // connect from any other connection is ignored.
                    if (rConnection == masterConnection)
                    {
                        // Sends just the Info code with no arguments; the reply arrives as a
                        // DataEvent and is parsed by ReadServers.
                        Send(masterConnection, Channel.Reliable, MasterPacket.Info);
                    }
                    else if (rConnection == connection)
                    {
                        gameMan.UI.OpenMenu(gameMan.UI.loginMenu);
                    }
                    else if (pings.TryGetValue(rConnection, out server))
                    {
                        // A ping connection only measures how long the connect took, so it is
                        // dropped from pings and closed as soon as it connects.
                        pings.Remove(rConnection);
                        NetworkTransport.Disconnect(host, rConnection, out rError);
                        // server.ping held the start timestamp from ReadServers; subtracting turns
                        // it into elapsed time, e.g. a start of 1000 and a connect at 1045 give a
                        // ping of 45.
                        server.ping = NetworkTransport.GetNetworkTimestamp() - server.ping;
                        gameMan.UI.serverMenu.AddRow(server);
                    }
                    break;
                case NetworkEventType.DataEvent:
                    // Each data event is parsed from the start; the first byte is the packet code
                    // written by the sender's Send.
                    reader.SeekZero();
                    byte packet = reader.ReadByte();
                    if (rConnection == masterConnection)
                    {
                        // Any data from the master is parsed as the server list, whatever its code
                        // byte.
                        ReadServers();
                    }
                    else
                    {
                        HandlePacket(packet);
                    }
                    break;
                case NetworkEventType.DisconnectEvent:
                    // Only losing the game server ends the program; disconnects of the master or
                    // of ping connections are ignored.
                    if (rConnection == connection)
                    {
                        gameMan.UI.ShowGameMessage("Disconnected");
                        Application.Quit();
                    }
                    break;
                case NetworkEventType.Nothing:
                    // Nothing means the queue is empty, the only point where the loop waits for
                    // the next frame.
                    yield return null;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads the master's list and pings each server by connecting to it.
    /// </summary>
    private void ReadServers()
    {
        // A count, then for each server an address string, a port int, then a string and two bytes
        // that ServerInfo takes, read in argument order.
        short count = reader.ReadInt16();
        for (int i = 0; i < count; i++)
        {
            // Operands are evaluated left to right, so the host string is read before the port;
            // "host" and 6000 give "host:6000", the form Connect expects.
            string address = reader.ReadString() + ":" + reader.ReadInt32();
            // The current timestamp is stored as ping until the connect arrives, when ClientLoop
            // turns it into elapsed time.
            ServerInfo server = new ServerInfo(gameMan, gameMan.UI.serverMenu.content, address, reader.ReadString(), reader.ReadByte(), reader.ReadByte(), NetworkTransport.GetNetworkTimestamp());
            // Keyed by the new connection ID so that the ConnectEvent can find this server.
            pings[Connect(address)] = server;
        }
    }

    /// <summary>
    /// The code byte has already been read; each case must read its fields in the exact order and
    /// types the server wrote them, since the reader is positional and a misread shifts everything
    /// after it.
    /// </summary>
    private void HandlePacket(byte packet)
    {
        UIMan UI = gameMan.UI;
        // Starts as the local player for packets about this client; a few cases point it at
        // another player for their own use.
        ShPlayer player = myPlayer;
        ShEntity entity;
        switch (packet)
        {
            case ClPacket.AddEntity:
                short ID = reader.ReadInt16();
                // If the ID is already in use, the old entity is destroyed first, so the new one
                // replaces it instead of duplicating it.
                entity = FindByID(ID);
                if (entity)
                {
                    entity.Destroy();
                }
                // The second short is the prefab index for EntityMan; every new entity is parented
                // to the first space.
                entity = Instantiate(gameMan.entityMan.GetEntity(reader.ReadInt16()), gameMan.spaces[0]);
                // Order matters: PreInitialize gives the entity its ID and this manager,
                // ClEntityData then reads its extra data from the same packet, and Initialize runs
                // only after that data is in place.
                entity.PreInitialize(gameMan, ID, this);
                entity.clEntity.ClEntityData(reader);
                entity.Initialize();
                break;
            case ClPacket.ActivateEntity:
                entity = FindByID(reader.ReadInt16());
                // The position comes before the entity-specific data that ClActivateEntity reads.
                entity.SetPosition(reader.ReadVector3());
                entity.clEntity.ClActivateEntity(reader);
                break;
            case ClPacket.DeactivateEntity:
                FindByID(reader.ReadInt16()).clEntity.ClDeactivateEntity();
                break;
            case ClPacket.DestroyEntity:
                FindByID(reader.ReadInt16()).Destroy();
                break;
            // Both update packets share one layout; only UpdateHard passes true as SetTransform's
            // third argument.
            case ClPacket.UpdateSmooth:
            case ClPacket.UpdateHard:
                entity = FindByID(reader.ReadInt16());
                Vector3 position = reader.ReadVector3();
                Quaternion rotation = reader.ReadQuaternion();
                entity.SetTransform(position, rotation, packet == ClPacket.UpdateHard);
                // For players the two most recent states are kept: latestState moves into
                // lastState and the new one is stamped with local arrival time.
                player = entity as ShPlayer;
                if (player)
                {
                    player.clPlayer.lastState = player.clPlayer.latestState;
                    player.clPlayer.latestState = new NetState(Time.time, position, rotation, player.StanceByte());
                }
                break;
            case ClPacket.Spawn:
                FindByID(reader.ReadInt16()).Spawn(reader.ReadVector3(), reader.ReadQuaternion());
                break;
            case ClPacket.SetDoor:
                ((ClDoor)FindByID(reader.ReadInt16()).clEntity).ClSetDoor(reader.ReadByte(), true);
                break;
            case ClPacket.UpdateTime:
                // Two floats and an int, passed to the world in the order read.
                world.ClUpdateTime(reader.ReadSingle(), reader.ReadSingle(), reader.ReadInt32());
                break;
            case ClPacket.Timescale:
                gameMan.SetTimescale(reader.ReadSingle());
                break;
            case ClPacket.SetEquipable:
                FindByID<ShPlayer>(reader.ReadInt16()).clPlayer.ClSetEquipable(reader.ReadInt16());
                break;
            case ClPacket.SetWearable:
                FindByID<ShPlayer>(reader.ReadInt16()).SetWearable(reader.ReadInt16());
                break;
            case ClPacket.SerializedItems:
                // This case and the others that use player without reading an ID apply to the
                // local player, so they need myPlayer set by an earlier AddEntity.
                player.inventory.DeserializeMyItems(reader.ReadBytesAndSize());
                break;
            case ClPacket.SerializedWearables:
                player.DeserializeWearables(reader.ReadBytesAndSize());
                break;
            case ClPacket.SerializedOffenses:
                player.DeserializeOffenses(reader.ReadBytesAndSize());
                break;
            case ClPacket.AddCrime:
                player.AddCrime(reader.ReadByte());
                break;
            case ClPacket.ClearCrimes:
                player.ClearCrimes();
                break;
            case ClPacket.Effect:
                player.StartEffect(reader.ReadByte());
                break;
            case ClPacket.Stat:
                UI.HUD.UpdateStat(reader.ReadByte(), reader.ReadSingle());
                break;
            case ClPacket.ServerInfo:
            case ClPacket.GameMessage:
                // Both packets carry one string, shown as a game message.
                UI.ShowGameMessage(reader.ReadString());
                break;
            case ClPacket.SetAdmin:
                player.admin = true;
                break;
            case ClPacket.FailPassword:
                UI.ShowGameMessage("Login failed");
                break;
            case ClPacket.Jump:
                FindByID<ShPlayer>(reader.ReadInt16()).Jump();
                break;
            case ClPacket.Stance:
                player = FindByID<ShPlayer>(reader.ReadInt16());
                // The stance change runs as a coroutine started on the player's own object.
                player.StartCoroutine(player.clPlayer.ClSetStance(reader.ReadByte()));
                break;
            case ClPacket.UpdateHealth:
                // Health is set straight from the server; ShDie runs when the new value counts as
                // dead, and only the local player's HUD is refreshed.
                ShMovable movable = FindByID<ShMovable>(reader.ReadInt16());
                movable.health = reader.ReadSingle();
                if (movable.IsDead())
                {
                    movable.ShDie();
                }
                if (movable == player)
                {
                    UI.HUD.UpdateHUDAll();
                }
                break;
            case ClPacket.EnterVehicle:
                FindByID<ShPlayer>(reader.ReadInt16()).EnterVehicle(FindByID<ShVehicle>(reader.ReadInt16()), reader.ReadByte());
                break;
            case ClPacket.ExitVehicle:
                FindByID<ShPlayer>(reader.ReadInt16()).ExitVehicle();
                break;
            case ClPacket.Jail:
                player.ShSendToJail();
                break;
            case ClPacket.GetJob:
            case ClPacket.LoseJob:
                // GetJob sets isPolice to true and LoseJob sets it to false; both share one
                // layout.
                FindByID<ShPlayer>(reader.ReadInt16()).isPolice = packet == ClPacket.GetJob;
                break;
            case ClPacket.Fire:
                FindByID<ShPlayer>(reader.ReadInt16()).Fire();
                break;
            case ClPacket.EnterPlace:
                player.currentPlace = FindByID<ShPlace>(reader.ReadInt16());
                break;
            case ClPacket.ExitPlace:
                player.clPlayer.ClExitPlace();
                break;
            case ClPacket.View:
            case ClPacket.Searching:
            case ClPacket.Shopping:
                // All three read the other entity's ID and then its serialized items; Shopping
                // uses the shop format, the others DeserializeMyItems, and the menu type follows
                // the packet code.
                player.otherEntity = FindByID(reader.ReadInt16());
                if (packet == ClPacket.Shopping)
                {
                    player.otherEntity.inventory.DeserializeShop(reader.ReadBytesAndSize());
                }
                else
                {
                    player.otherEntity.inventory.DeserializeMyItems(reader.ReadBytesAndSize());
                }
                UI.ShowInventory(packet == ClPacket.View ? MenuType.View : packet == ClPacket.Shopping ? MenuType.Shopping : MenuType.Searching);
                break;
            case ClPacket.ShowTradeInventory:
                player.otherEntity = FindByID(reader.ReadInt16());
                // Both trade lists start empty, so nothing left from an earlier trade shows.
                player.inventory.tradeItems.Clear();
                player.otherEntity.inventory.tradeItems.Clear();
                UI.ShowInventory(MenuType.Trade);
                break;
            case ClPacket.ShowSearchedInventory:
                UI.ShowInventory(MenuType.Searched);
                break;
            case ClPacket.TransferItem:
                // Layout is delta byte, item index short, amount int; four delta codes change the
                // other entity's items or trade items, and any other code goes to the local
                // inventory's TransferItem.
                byte delta = reader.ReadByte();
                short itemIndex = reader.ReadInt16();
                int amount = reader.ReadInt32();
                if (delta == DeltaInv.AddToOther)
                {
                    player.otherEntity.inventory.AddToMyItems(itemIndex, amount);
                }
                else if (delta == DeltaInv.RemoveFromOther)
                {
                    player.otherEntity.inventory.RemoveFromMyItems(itemIndex, amount);
                }
                else if (delta == DeltaInv.OtherToTrade)
                {
                    player.otherEntity.inventory.AddToTradeItems(itemIndex, amount);
                }
                else if (delta == DeltaInv.TradeToOther)
                {
                    player.otherEntity.inventory.RemoveFromTradeItems(itemIndex, amount);
                }
                else
                {
                    player.inventory.TransferItem(delta, itemIndex, amount, false);
                }
                break;
            case ClPacket.UpdateShopValue:
                // The price of an item sold to the merchant comes before the item itself.
                itemIndex = reader.ReadInt16();
                // Adding an amount of zero makes sure an entry exists at this index before its
                // value is set.
                player.otherEntity.inventory.AddToMyItems(itemIndex, 0);
                player.otherEntity.inventory.myItems[itemIndex].currentValue = reader.ReadInt32();
                break;
            case ClPacket.SelfFinalized:
                player.lockedTrade = true;
                break;
            case ClPacket.OtherFinalized:
                ((ShPlayer)player.otherEntity).lockedTrade = true;
                break;
            case ClPacket.OtherConfirmed:
                UI.ShowGameMessage("Trade confirmed");
                break;
            case ClPacket.FinishTrade:
                // The boolean is passed to FinishTrade, and the current menu closes afterwards.
                player.FinishTrade(reader.ReadBoolean());
                UI.CloseCurrentMenu();
                break;
            case ClPacket.DestroyMenu:
                UI.CloseCurrentMenu();
                break;
            case ClPacket.ShowCrimes:
                // Here player becomes the player whose crimes are shown, not the local one.
                player = FindByID<ShPlayer>(reader.ReadInt16());
                player.DeserializeOffenses(reader.ReadBytesAndSize());
                UI.ShowCrimes(player);
                break;
            case ClPacket.ShowATMMenu:
                // The menu opens first, then gets the balance read from the packet.
                UI.OpenMenu(UI.atmMenu);
                UI.atmMenu.UpdateBalance(reader.ReadInt32());
                break;
            case ClPacket.UpdateBalance:
                UI.atmMenu.UpdateBalance(reader.ReadInt32());
                break;
        }
        // The inventory packets, TransferItem to UpdateShopValue, show in an open inventory menu.
        if (packet >= ClPacket.TransferItem && packet <= ClPacket.UpdateShopValue && UI.currentMenu == UI.inventoryMenu)
        {
            UI.inventoryMenu.Refill();
        }
    }
}
