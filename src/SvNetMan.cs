/*
 * Runs the game server: it loads bans, admins, settings and server info, opens a player host and a
 * separate master-server link, and drives everything through coroutines on Unity's main thread.
 * ServerLoop reads each network event and passes data packets from logged-in players to a handler
 * table keyed by packet id; connections without a player may only register or log in. MasterLoop
 * and UpdatePlayerCount keep the master server informed, and CleanupSectors despawns random spawns
 * in sectors no player controls. The two receive loops and all senders share the inherited buffer,
 * reader, writer and the r-prefixed result fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server side of NetMan. StartServerNetwork must run before any other method, because it builds
/// the formatter and loads the sets that the loops and login read.
/// </summary>
public class SvNetMan : NetMan
{
	/// <summary>
	/// Host id used only for the master-server link, kept apart from the player host in host.
	/// </summary>
	private int masterHost;
	private int masterConnection;
	/// <summary>
	/// Last connection count sent to the master, so a count is only sent again when it changes.
	/// </summary>
	private int playerCount;
	/// <summary>
	/// Every transport connection since its ConnectEvent, logged in or not; Disconnect removes it.
	/// </summary>
	protected HashSet<int> connections = new HashSet<int>();
	/// <summary>
	/// Matches only strings of ASCII letters and digits, including the empty string;
	/// ValidCredential enforces length separately.
	/// </summary>
	private Regex regex = new Regex(@"^[a-zA-Z0-9]*$");

	[NonSerialized]
	public HashSet<string> bannedIPs;
	[NonSerialized]
	public HashSet<string> admins;
	[SerializeField]
	private string adminFile;
	[SerializeField]
	private string banFile;
	[SerializeField]
	private string settingsFile;
	[SerializeField]
	private string serverInfoFile;

	[NonSerialized]
	public MultiDictionary<Transform, int, int, Sector> sectors = new MultiDictionary<Transform, int, int, Sector>();
	[NonSerialized]
	public MultiDictionary<Transform, int, int, Sector> checkSectors = new MultiDictionary<Transform, int, int, Sector>();

	public byte maxPlayers;
	public string serverName;
	public string serverInfo;
	public int sectorSize;
	[NonSerialized]
	public bool voting;

	/// <summary>
	/// Packet id to handler; filled by UpdateHandlers and used by ServerLoop only for senders that
	/// already have a player.
	/// </summary>
	private Dictionary<byte, Action<NetworkReader, SvPlayer>> handler = new Dictionary<byte, Action<NetworkReader, SvPlayer>>();
	[NonSerialized]
	public BinaryFormatter formatter;
	[NonSerialized]
	public EntityCollection missionPlayers = new EntityCollection();

	/// <summary>
	/// Coroutine that sets voting for gameMan.voteTime seconds of scaled time, checking every 0.1
	/// s, then starts the current mission only when two or more players have joined it.
	/// </summary>
	public IEnumerator StartVote()
	{
		voting = true;

		float endVoteTime = Time.time + gameMan.voteTime;
		while(Time.time < endVoteTime)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// One volunteer is not enough: with a count of 1 the mission players are told and cleared,
		// and the current mission is dropped.
		if(missionPlayers.Count >= 2)
		{
			SendToMissionPlayers(Channel.Reliable, ClPacket.StartMission, gameMan.currentMission.index);
			gameMan.SetMission(gameMan.currentMission.index);
		}
		else
		{
			SendToMissionPlayers(Channel.Unsequenced, ClPacket.GameMessage, "Not enough players");
			missionPlayers.Clear();
			gameMan.currentMission = null;
		}

		voting = false;
	}

	// gets a sector from specified coordinates
	public Sector GetSector(Transform spaceT, Vector3 position)
	{
		// Floor division keeps negative positions in their own cell: with sectorSize 100, x = -1
		// gives -1, x = 150 gives 1 and x = 99 gives 0.
		int x = Mathf.FloorToInt(position.x / sectorSize);
		int z = Mathf.FloorToInt(position.z / sectorSize);

		if(sectors.ContainsKey(spaceT, x, z))
		{
			return sectors[spaceT, x, z];
		}
		// An unknown cell yields a new Sector built with checkSectors rather than one read from
		// sectors.
		return new Sector(spaceT, x, z, checkSectors);
	}

	/// <summary>
	/// Runs once a second for the server's lifetime, checking only sectors in checkSectors;
	/// checkSectors is cleared afterwards, so a sector is checked again only if it is touched anew.
	/// </summary>
	private IEnumerator CleanupSectors()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);

			MultiDictionaryEnum<Transform, int, int, Sector> sectorEnum = checkSectors.GetEnumerator();
			while(sectorEnum.MoveNext())
			{
				Sector sector = sectorEnum.Current;
				if(!sector.PlayerControlled())
				{
					List<ShEntity> toDespawn = new List<ShEntity>();
					// Random spawns are gathered first and despawned after the scan, so
					// sector.centered is not enumerated while despawns run.
					foreach(ShEntity centered in sector.centered)
					{
						if(centered.svEntity.randomSpawn)
						{
							toDespawn.Add(centered);
						}
					}

					foreach(ShEntity entity in toDespawn)
					{
						entity.svEntity.Despawn();
					}
				}
				// A sector with no controlled entities is removed from sectors; a later GetSector
				// for that cell builds a new one.
				if(sector.controlled.Count == 0)
				{
					sectors.Remove(sector.spaceT, sector.x, sector.z);
				}
			}
			checkSectors.Clear();
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a repeated key, so each SvPacket id may be registered once and this
	/// must run once. The StartVote entry binds to the reader overload, not to the vote coroutine.
	/// </summary>
	protected override void UpdateHandlers()
	{
		handler.Add(SvPacket.SetWearable, SetWearable);
		handler.Add(SvPacket.Fire, Fire);
		handler.Add(SvPacket.TransferView, TransferView);
		handler.Add(SvPacket.TransferSearch, TransferSearch);
		handler.Add(SvPacket.TransferShop, TransferShop);
		handler.Add(SvPacket.TransferTrade, TransferTrade);
		handler.Add(SvPacket.View, View);
		handler.Add(SvPacket.Rob, Rob);
		handler.Add(SvPacket.Collect, Collect);
		handler.Add(SvPacket.StopInventory, StopInventory);
		handler.Add(SvPacket.Drop, Drop);
		handler.Add(SvPacket.TradeRequest, TradeRequest);
		handler.Add(SvPacket.FinalizeTrade, FinalizeTrade);
		handler.Add(SvPacket.ConfirmTrade, ConfirmTrade);
		handler.Add(SvPacket.GetItemValue, GetItemValue);
		handler.Add(SvPacket.CheckHit, CheckHit);
		handler.Add(SvPacket.Reload, Reload);
		handler.Add(SvPacket.ExitVehicle, ExitVehicle);
		handler.Add(SvPacket.Drive, Drive);
		handler.Add(SvPacket.Passenger, Passenger);
		handler.Add(SvPacket.SetVehicle, SetVehicle);
		handler.Add(SvPacket.BuyEntity, BuyEntity);
		handler.Add(SvPacket.GetEntityValue, GetEntityValue);
		handler.Add(SvPacket.StealVehicle, StealVehicle);
		handler.Add(SvPacket.HandsUp, HandsUp);
		handler.Add(SvPacket.ShowCrimes, ShowCrimes);
		handler.Add(SvPacket.Search, Search);
		handler.Add(SvPacket.Shop, Shop);
		handler.Add(SvPacket.GetJob, GetJob);
		handler.Add(SvPacket.QuitJob, QuitJob);
		handler.Add(SvPacket.Restrain, Restrain);
		handler.Add(SvPacket.Unrestrain, Unrestrain);
		handler.Add(SvPacket.Free, Free);
		handler.Add(SvPacket.Ticket, Ticket);
		handler.Add(SvPacket.BombDoor, BombDoor);
		handler.Add(SvPacket.UpdateInput, UpdateInput);
		handler.Add(SvPacket.UpdateMovable, UpdateMovable);
		handler.Add(SvPacket.UpdateRotation, UpdateRotation);
		handler.Add(SvPacket.Jump, Jump);
		handler.Add(SvPacket.PlaceInCar, PlaceInCar);
		handler.Add(SvPacket.RemoveFromCar, RemoveFromCar);
		handler.Add(SvPacket.PlaceInJail, PlaceInJail);
		handler.Add(SvPacket.AccessATM, AccessATM);
		handler.Add(SvPacket.Deposit, Deposit);
		handler.Add(SvPacket.Withdraw, Withdraw);
		handler.Add(SvPacket.LocalMessage, LocalMessage);
		handler.Add(SvPacket.GlobalMessage, GlobalMessage);
		handler.Add(SvPacket.Repair, Repair);
		handler.Add(SvPacket.Process, Process);
		handler.Add(SvPacket.SetSiren, SetSiren);
		handler.Add(SvPacket.TrySetEquipable, TrySetEquipable);
		handler.Add(SvPacket.KickPlayer, KickPlayer);
		handler.Add(SvPacket.BanPlayer, BanPlayer);
		handler.Add(SvPacket.Consume, Consume);
		handler.Add(SvPacket.DrugTest, DrugTest);
		handler.Add(SvPacket.Suicide, Suicide);
		handler.Add(SvPacket.Stance, Stance);
		handler.Add(SvPacket.EnterPlace, EnterPlace);
		handler.Add(SvPacket.ExitPlace, ExitPlace);
		handler.Add(SvPacket.VoiceChat, VoiceChat);
		handler.Add(SvPacket.Timescale, Timescale);
		handler.Add(SvPacket.StartVote, StartVote);
		handler.Add(SvPacket.VoteYes, VoteYes);
	}

	/// <summary>
	/// Every handler reads its fields in the exact order and types the client wrote them;
	/// reordering one read misparses the rest of the packet. Here: two signed bytes, then one
	/// unsigned byte.
	/// </summary>
	private void UpdateInput(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvUpdateInput(reader.ReadSByte(), reader.ReadSByte(), reader.ReadByte());
	}

	private void UpdateRotation(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvUpdateRotation(reader.ReadQuaternion());
	}

	private void UpdateMovable(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvUpdateMovable(reader.ReadInt16(), reader.ReadVector3(), reader.ReadQuaternion());
	}

	private void Fire(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvFire();
	}

	private void CheckHit(NetworkReader reader, SvPlayer svSender)
	{
		// The argument order is quaternion, Int16, byte, Int32, and C# evaluates arguments left to
		// right, so this is also the order on the wire.
		svSender.SvCheckHit(reader.ReadQuaternion(), reader.ReadInt16(), reader.ReadByte(), reader.ReadInt32());
	}

	private void Jump(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvJump();
	}
	
	private void Stance(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSetStance(reader.ReadByte());
	}

	private void TrySetEquipable(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTrySetEquipable(reader.ReadInt16());
	}

	private void SetWearable(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSetWearable(reader.ReadInt16());
	}

	private void ExitVehicle(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvExitVehicle();
	}

	private void Drive(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvDrive(reader.ReadInt16());
	}

	private void StealVehicle(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvStealVehicle(reader.ReadInt16());
	}

	private void Passenger(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvPassenger(reader.ReadInt16());
	}

	private void BuyEntity(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvBuyVehicle(reader.ReadInt16());
	}

	private void EnterPlace(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvEnterPlace(reader.ReadInt16());
	}

	private void ExitPlace(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvExitPlace(reader.ReadInt16());
	}

	private void VoiceChat(NetworkReader reader, SvPlayer svSender)
	{
		// The voice payload is length-prefixed, so its size comes from the packet itself.
		svSender.SvVoiceChat(reader.ReadBytesAndSize());
	}

	private void Timescale(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTimescale(reader.ReadSingle());
	}

	private void StartVote(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvStartVote(reader.ReadByte());
	}

	private void VoteYes(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvVoteYes();
	}

	private void ShowCrimes(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvShowCrimes(reader.ReadInt16());
	}

	private void Collect(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvCollect(reader.ReadInt16());
	}

	private void ConfirmTrade(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvConfirmTrade();
	}

	private void Drop(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvDrop();
	}

	private void FinalizeTrade(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvFinalizeTrade();
	}

	private void Free(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvFree(reader.ReadInt16());
	}

	private void GetJob(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvGetJob(reader.ReadInt16());
	}

	private void GetItemValue(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvGetItemValue(reader.ReadInt16());
	}

	private void GetEntityValue(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvGetEntityValue(reader.ReadInt16());
	}

	private void HandsUp(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvHandsUp(reader.ReadInt16());
	}

	private void QuitJob(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvQuitJob(reader.ReadInt16());
	}

	private void Reload(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvReload();
	}

	private void Restrain(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvRestrain(reader.ReadInt16());
	}

	private void Search(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSearch(reader.ReadInt16());
	}

	private void BombDoor(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvBombDoor(reader.ReadInt16());
	}

	private void Shop(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvShop(reader.ReadInt16());
	}

	private void StopInventory(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvStopInventory();
	}

	private void Ticket(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTicket(reader.ReadInt16());
	}

	private void TradeRequest(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTradeRequest(reader.ReadInt16());
	}

	private void TransferSearch(NetworkReader reader, SvPlayer svSender)
	{
		// The four Transfer packets share one layout: a byte, an Int16 and an Int32.
		svSender.SvTransferSearch(reader.ReadByte(), reader.ReadInt16(), reader.ReadInt32());
	}

	private void TransferShop(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTransferShop(reader.ReadByte(), reader.ReadInt16(), reader.ReadInt32());
	}

	private void TransferTrade(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTransferTrade(reader.ReadByte(), reader.ReadInt16(), reader.ReadInt32());
	}

	private void TransferView(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvTransferView(reader.ReadByte(), reader.ReadInt16(), reader.ReadInt32());
	}

	private void SetVehicle(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSetVehicle(reader.ReadInt16(), reader.ReadByte());
	}

	private void Unrestrain(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvUnrestrain(reader.ReadInt16());
	}

	private void View(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvView(reader.ReadInt16());
	}

	private void Rob(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvRob(reader.ReadInt16());
	}

	private void PlaceInCar(NetworkReader reader, SvPlayer svSender)
	{
		// Two Int16 values, read first then second, passed in that order.
		svSender.SvPlaceInCar(reader.ReadInt16(), reader.ReadInt16());
	}

	private void RemoveFromCar(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvRemoveFromCar(reader.ReadInt16());
	}

	private void PlaceInJail(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvPlaceInJail(reader.ReadInt16());
	}

	private void AccessATM(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvAccessATM(reader.ReadInt16());
	}

	private void Deposit(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvDeposit(reader.ReadInt32());
	}

	private void Withdraw(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvWithdraw(reader.ReadInt32());
	}

	private void GlobalMessage(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvGlobalChatMessage(reader.ReadString());
	}

	private void LocalMessage(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvLocalChatMessage(reader.ReadString());
	}

	private void Repair(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvRepair(reader.ReadInt16());
	}

	private void Process(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvProcess(reader.ReadInt16());
	}

	private void SetSiren(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSetSiren(reader.ReadBoolean());
	}

	private void KickPlayer(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvKickPlayer(reader.ReadInt16());
	}

	private void BanPlayer(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvBanPlayer(reader.ReadInt16());
	}

	private void Consume(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvConsume(reader.ReadInt16());
	}

	private void DrugTest(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvDrugTest(reader.ReadInt16());
	}

	private void Suicide(NetworkReader reader, SvPlayer svSender)
	{
		svSender.SvSuicide();
	}

	/// <summary>
	/// Rebuilds the set from scratch each call. Lines starting with "#" are skipped, blank lines
	/// are added as empty strings, and duplicates collapse. File.ReadAllLines throws if the file is
	/// missing.
	/// </summary>
	private void ParseFile(ref HashSet<string> hashSet, string file)
	{
		hashSet = new HashSet<string>();

		string[] lines = File.ReadAllLines(file);

		foreach(string line in lines)
		{
			if(line.StartsWith("#"))
			{
				continue;
			}
			hashSet.Add(line);
		}
	}

	/// <summary>
	/// Reads key=value lines; comments, lines without "=" and unknown keys are ignored. Only the
	/// text between the first and second "=" is used, so "ServerName = a=b" sets the name to "a".
	/// </summary>
	private void ParseServerSettings()
	{
		string[] lines = File.ReadAllLines(settingsFile);

		foreach(string line in lines)
		{
			if(line.StartsWith("#"))
			{
				continue;
			}
			string[] parts = line.Split('=');

			if(parts.Length < 2)
			{
				continue;
			}
			parts[0] = parts[0].Trim();
			parts[1] = parts[1].Trim();

			switch(parts[0])
			{
				case "ServerName":
					serverName = parts[1];
					break;

				case "Players":
					// TryParse sets maxPlayers to 0 when it fails, for example for "300", which is
					// beyond a byte, or for "ten".
					byte.TryParse(parts[1], out maxPlayers);
					break;
			}
		}
	}

	private void ParseServerInfo()
	{
		serverInfo = File.ReadAllText(serverInfoFile);
	}

	/// <summary>
	/// The set changes at once; the file gets the address on a new line, so later bans each get
	/// their own line.
	/// </summary>
	public void AddBannedIP(string address)
	{
		bannedIPs.Add(address);
		File.AppendAllText(banFile, Environment.NewLine + address);
	}

	// quits the application once no connections remain
	private IEnumerator SingleplayerLoop()
	{
		// Real-time waits are not affected by Time.timeScale. The first 8 s give the local client
		// time to connect before an empty connection set ends the application.
		yield return new WaitForSecondsRealtime(8);

		while(true)
		{
			yield return new WaitForSecondsRealtime(0.5f);

			if(connections.Count == 0)
			{
				Application.Quit();
			}
		}
	}

	public void StartServerNetwork()
	{
		// BinaryFormatter cannot serialize Vector3 or Quaternion itself, so surrogates are
		// registered for both before any save is read.
		SurrogateSelector selector = new SurrogateSelector();
		Vector3SerializationSurrogate vectorSS = new Vector3SerializationSurrogate();
		QuaternionSerializationSurrogate quatSS = new QuaternionSerializationSurrogate();
		selector.AddSurrogate(typeof(Vector3), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), vectorSS);
		selector.AddSurrogate(typeof(Quaternion), new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All), quatSS);
		formatter = new BinaryFormatter();
		formatter.SurrogateSelector = selector;

		// load bans and admins
		ParseFile(ref bannedIPs, banFile);
		ParseFile(ref admins, adminFile);
		ParseServerSettings();
		ParseServerInfo();

		// There is no need for client networking on server
		Destroy(GetComponent<ClNetMan>());

		InitializeNetwork();

		// The player host takes up to maxPlayers connections on the configured port; the master
		// host has one connection slot.
		host = StartHost(maxPlayers, gameMan.serverPort);
		masterHost = StartHost(1, 0);

		// ServerLoop, CleanupSectors and the master coroutines all run on the main thread, one
		// after another within a frame.
		StartCoroutine(ServerLoop()); // main coroutine
		StartCoroutine(CleanupSectors());

		// master
		ConnectToMaster();
		StartCoroutine(UpdatePlayerCount());

		if(Environment.CommandLine.Contains(gameMan.singleplayerArgument))
		{
			StartCoroutine(SingleplayerLoop());
		}
	}

	private void ConnectToMaster()
	{
		// Failure is only logged and no retry happens here; MasterLoop starts only on success, and
		// later errors are retried from inside it.
		masterConnection = NetworkTransport.Connect(masterHost, gameMan.masterAddress, gameMan.masterPort, 0, out rError);
		if(rError != 0 || masterConnection == Connection.Error)
		{
			Debug.Log("Could not connect to master");
			// failed to connect to master
		}
		else
		{
			// connected to master, load up MasterLoop
			StartCoroutine(MasterLoop());
		}
	}

	/// <summary>
	/// Rebuilds a saved player in space 0. ApplyPrePlayerData runs before AddExistingEntity assigns
	/// the index and initializes the entity, and ApplyPostPlayerData runs after.
	/// </summary>
	public void LoadNewPlayer(PlayerData playerData, int connection)
	{
		ShPlayer player = Instantiate(gameMan.entityMan.GetEntity(playerData.skinEntityIndex).gameObject).GetComponent<ShPlayer>();
		player.SetTransform(playerData.position, playerData.rotation, false);
		player.GetPositionT().SetParent(gameMan.spaces[0], true);
		player.svPlayer.connection = connection;
		player.svPlayer.playerData = playerData;
		player.svPlayer.ApplyPrePlayerData();
		AddExistingEntity(player);
		player.svPlayer.ApplyPostPlayerData();
	}

	/// <summary>
	/// The save is written at once, so SaveExists is then true for this name and a second
	/// registration with it fails.
	/// </summary>
	public void AddNewPlayer(GameObject prefab, Transform t, string playerName, string password, byte[] wearableIndices, int connection)
	{
		ShPlayer player = Instantiate(prefab, t.position, t.rotation).GetComponent<ShPlayer>();
		player.GetPositionT().SetParent(gameMan.spaces[0], true);
		player.username = playerName;
		player.svPlayer.password = password;
		player.svPlayer.wearableIndices = wearableIndices;
		player.svPlayer.connection = connection;
		AddExistingEntity(player);
		player.svPlayer.Save();
	}

	/// <summary>
	/// Spawns at the origin in space 0 and marks the entity as a random spawn, which CleanupSectors
	/// may despawn.
	/// </summary>
	public ShEntity AddRandomSpawn(GameObject prefab)
	{
		ShEntity entity = Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<ShEntity>();
		entity.GetPositionT().SetParent(gameMan.spaces[0], true);
		entity.svEntity.randomSpawn = true;
		entity.svEntity.respawnable = true;
		AddExistingEntity(entity);
		return entity;
	}

	public void RespawnEntity(ShEntity e)
	{
		// Respawns the same prefab, looked up by entity index, at the entity's current parent,
		// position and rotation after 60 s, as respawnable and never as a mission entity.
		AddNewEntityDelayCaller(gameMan.entityMan.GetEntity(e.index).gameObject, e.GetParent(), e.GetPosition(), e.GetRotation(), true, false, 60.0f);
	}

	public void AddNewEntityDelayCaller(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, bool respawnable, bool missionEntity, float delay)
	{
		StartCoroutine(AddNewEntityDelay(prefab, parent, position, rotation, respawnable, missionEntity, delay));
	}

	/// <summary>
	/// Waits in scaled time, so a changed Time.timeScale stretches or shortens the delay.
	/// </summary>
	private IEnumerator AddNewEntityDelay(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, bool respawnable, bool missionEntity, float delay)
	{
		yield return new WaitForSeconds(delay);

		AddNewEntity(prefab, parent, position, rotation, respawnable, missionEntity);
	}

	public ShEntity AddNewEntity(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, bool respawnable, bool missionEntity)
	{
		ShEntity entity = Instantiate(prefab, position, rotation).GetComponent<ShEntity>();
		entity.GetPositionT().SetParent(parent, true);
		entity.svEntity.respawnable = respawnable;
		entity.missionEntity = missionEntity;
		AddExistingEntity(entity);

		return entity;
	}

	/// <summary>
	/// Takes the smallest free index from 1 upward, so 0 is never used; with 1, 2 and 4 taken, the
	/// entity gets 3. The index is set before Initialize runs.
	/// </summary>
	public void AddExistingEntity(ShEntity entity)
	{
		// get a free index to use
		short i = 1;
		while(entities.Contains(i))
		{
			i++;
		}

		entity.PreInitialize(gameMan, i, this);
		entity.Initialize();
	}

	public bool SaveExists(string username)
	{
		return File.Exists(GetSavePath(username));
	}

	public string GetSavePath(string username)
	{
		// For username "bob" this gives persistentDataPath + "/PlayerData/bob.dat".
		return Application.persistentDataPath + "/PlayerData/" + username + ".dat";
	}

	// privates
	private bool ValidCredential(string credential, bool alphanumeric)
	{
		// The bounds include both ends: 3 to 16 characters. With alphanumeric set, "abc1" passes,
		// while "ab" and "abc_1" fail.
		if(credential.Length >= 3 && credential.Length <= 16)
		{
			if(alphanumeric)
			{
				if(regex.IsMatch(credential))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}
		else
		{
			return false;
		}
	}

	private void SvRegister(byte skinIndex, string username, string password, byte[] wearables, int connection)
	{
		// An out-of-range skin index closes the connection instead of sending FailPassword.
		if(skinIndex < 0 || skinIndex >= gameMan.skinPrefabs.Length)
		{
			Disconnect(connection);
			return;
		}

		GameObject prefab = gameMan.skinPrefabs[skinIndex];

		// check if that name is taken
		if(!SaveExists(username) && ValidCredential(username, true) && ValidCredential(password, false))
		{
			AddNewPlayer(prefab, gameMan.GetRandomSpawn(), username, HashPassword(password, null), wearables, connection);
		}
		else
		{
			// fail, tell client
			FailPassword(connection);
		}
	}

	// "salt:hash" in base64, PBKDF2 over the password with the salt of the stored hash, or a new one
	private string HashPassword(string password, string stored)
	{
		// With no stored value, a new 16-byte random salt is made; otherwise the salt is the
		// base64 text before ":" in the stored value, so the same password gives the same result.
		byte[] salt = stored == null ? new byte[16] : Convert.FromBase64String(stored.Split(':')[0]);
		if(stored == null)
		{
			using(RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(salt);
		}
		// PBKDF2 with SHA-256, 100000 iterations and 32 output bytes. The result is 24 base64
		// characters of salt, ":" and 44 of hash, 69 in all, which is always longer than 16.
		using(Rfc2898DeriveBytes hash = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
		{
			return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash.GetBytes(32));
		}
	}

	/// <summary>
	/// Scans non-serverside entities, treated as players, for a matching username, so one account
	/// cannot be loaded twice.
	/// </summary>
	private bool LoggedIn(string username)
	{
		foreach(ShEntity entity in entities)
		{
			if(!entity.svEntity.IsServerside())
			{
				ShPlayer p = entity as ShPlayer;
				if(p.username == username)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void SvLogin(string username, string password, int connection)
	{
		// check if save exists
		if(ValidCredential(username, true) && SaveExists(username) && !LoggedIn(username))
		{
			// load save
			FileStream fileStream = File.OpenRead(GetSavePath(username));
			PlayerData playerData = null;
			try
			{
				// A save that cannot be read, or one from another game version, is deleted and the
				// client gets FailPassword.
				playerData = (PlayerData)formatter.Deserialize(fileStream);
			}
			catch(Exception e)
			{
				Debug.Log("Failed to serialize PlayerData: " + e.Message);
				fileStream.Close();
				FailPassword(connection);
				File.Delete(GetSavePath(username));
				return;
			}
			fileStream.Close();

			if(gameMan.version != playerData.version)
			{
				FailPassword(connection);
				File.Delete(GetSavePath(username));
				return;
			}

			// check password against its salted hash; a save from before hashing holds it plain, at most 16 long, and gets hashed now
			bool hashed = playerData.password.Length > 16;
			if((hashed ? HashPassword(password, playerData.password) : password) == playerData.password)
			{
				// The new hash is stored in playerData before the player loads, so the loaded
				// player holds the hashed form.
				if(!hashed) playerData.password = HashPassword(password, null);
				LoadNewPlayer(playerData, connection);
				return;
			}
		}
		// fail, tell client
		FailPassword(connection);
	}

	private void FailPassword(int connection)
	{
		SendToConnection(connection, Channel.Reliable, ClPacket.FailPassword);
	}

	/// <summary>
	/// Reads the version string that follows the packet id; it must run before the credential
	/// reads, since they continue from the same reader position.
	/// </summary>
	private bool CheckVersion(int connection)
	{
		string versionString = string.Empty;
		try
		{
			versionString = reader.ReadString();
		}
		catch(Exception)
		{
			Disconnect(rConnection);
			return false;
		}

		if(versionString != gameMan.version)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	// coroutine (main loop)
	private IEnumerator ServerLoop()
	{
		// Each pass reads one event and yields only on error or when the queue is empty, so all
		// queued events are handled in the same frame.
		while(true)
		{
			rData = NetworkTransport.ReceiveFromHost(host, out rConnection, out rChannel, buffer, buffer.Length, out rDataSize, out rError);
			if(rError != 0)
			{
				Disconnect(rConnection);
				yield return null;
			}
			else
			{
				switch(rData)
				{
					case NetworkEventType.DataEvent:
						// a packet that can't be read or handled is dropped, and the loop goes on
						try
						{
							reader.SeekZero();

							byte packet = reader.ReadByte();

							// A sender that has a player gets the handler table; a packet id with
							// no handler is ignored.
							ShPlayer sender = FindByConnection<ShPlayer>(rConnection);
							if(sender)
							{
								Action<NetworkReader, SvPlayer> methodToCall;
								if(handler.TryGetValue(packet, out methodToCall))
								{
									methodToCall(reader, sender.svPlayer);
								}
							}
							// login/register
							else
							{
								// Connections without a player can only send Register or Login;
								// any other packet from them is ignored.
								if(packet == SvPacket.Register)
								{
									if(CheckVersion(rConnection))
									{
										SvRegister(reader.ReadByte(), reader.ReadString(), reader.ReadString(), reader.ReadBytesAndSize(), rConnection);
									}
									else
									{
										FailPassword(rConnection);
									}
								}
								else if(packet == SvPacket.Login)
								{
									if(CheckVersion(rConnection))
									{
										SvLogin(reader.ReadString(), reader.ReadString(), rConnection);
									}
									else
									{
										FailPassword(rConnection);
									}
								}
							}
						}
						catch(Exception e)
						{
							Debug.LogException(e);
						}

						break;

					case NetworkEventType.ConnectEvent:
						// The connection is counted first, so Disconnect finds it in connections
						// when the address is banned.
						connections.Add(rConnection);
						if(bannedIPs.Contains(GetAddress(rConnection)))
						{
							Disconnect(rConnection);
						}
						break;

					case NetworkEventType.DisconnectEvent:
						Disconnect(rConnection);
						break;

					case NetworkEventType.Nothing:
						yield return null;
						break;
				}
			}
		}
	}

	// coroutine
	private IEnumerator UpdatePlayerCount()
	{
		// Every 5 s of real time, the count, which includes connections that have not logged in,
		// is sent only if it changed; it is cast to a byte for the packet.
		while(true)
		{
			yield return new WaitForSecondsRealtime(5);
			if(connections.Count != playerCount)
			{
				playerCount = connections.Count;
				SendToMaster(MasterPacket.PlayerCount, (byte)playerCount);
			}
		}
	}

	// coroutine (MasterLoop)
	private IEnumerator MasterLoop()
	{
		while(true)
		{
			// Uses the same receive fields as ServerLoop; the two never run at once, because
			// coroutines take turns on the main thread.
			rData = NetworkTransport.ReceiveFromHost(masterHost, out rConnection, out rChannel, buffer, buffer.Length, out rDataSize, out rError);
			if(rError != 0)
			{
				// On error, the link is closed, then after 30 s a new connection is tried; this
				// loop ends because a successful ConnectToMaster starts a fresh MasterLoop.
				NetworkTransport.Disconnect(masterHost, masterConnection, out rError);

				yield return new WaitForSecondsRealtime(30);

				Debug.Log("Reconnecting to master");
				ConnectToMaster();

				yield break;
			}
			else
			{
				switch(rData)
				{
					case NetworkEventType.ConnectEvent:
						Debug.Log("Connected and sending Server Info");
						// Sends the version, name, player limit and port to the master once each
						// time the link connects.
						SendToMaster(MasterPacket.Info, gameMan.version, serverName, maxPlayers, gameMan.serverPort);
						break;

					case NetworkEventType.DisconnectEvent:
						// A disconnect from the master ends the loop without reconnecting.
						yield break;

					case NetworkEventType.Nothing:
						yield return new WaitForSecondsRealtime(0.1f);
						break;
				}
			}
		}
	}

	public void SendToMaster(byte packet, params object[] args)
	{
		// Each send starts the writer at zero and sends writer.Position bytes of the shared
		// buffer: the packet id followed by each argument in order.
		writer.SeekZero();
		writer.Write(packet);
		foreach(object obj in args)
		{
			WriteObject(obj);
		}

		if(!NetworkTransport.Send(masterHost, masterConnection, Channel.Reliable, buffer, writer.Position, out rError) || rError != 0)
		{
			Debug.Log("Master Update Error " + rError);
		}
	}

	public void SendToMissionPlayers(int channel, byte packet, params object[] args)
	{
		// The packet is rebuilt for each player, because SendToConnection resets the writer every
		// time.
		foreach(ShPlayer player in missionPlayers)
		{
			SendToConnection(player.svPlayer.GetConnection(), channel, packet, args);
		}
	}

	public void SendToConnection(int connection, int channel, byte packet, params object[] args)
	{
		writer.SeekZero();
		writer.Write(packet);
		foreach(object obj in args)
		{
			WriteObject(obj);
		}

		NetworkTransport.Send(host, connection, channel, buffer, writer.Position, out rError);
	}

	/// <summary>
	/// Connections.Remove is true only the first time, so a connection that is disconnected twice,
	/// for example after a receive error and then a DisconnectEvent, destroys its entity once.
	/// </summary>
	public override void Disconnect(int connection)
	{
		base.Disconnect(connection);
		if(connections.Remove(connection))
		{
			ShEntity entity = FindByConnection(connection);
			if(entity)
			{
				entity.Destroy();
			}
		}
	}
}
