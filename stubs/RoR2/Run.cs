// Stand-in for Risk of Rain 2's run: the run, masters, inventories, players, console and chat.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        float runStopwatch;

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        void Start() => On.Chain.Run(On.RoR2.Run.Start, this, self => self.SetUpPlayers());

        void FixedUpdate() => On.Chain.Run(On.RoR2.Run.FixedUpdate, this, self => self.runStopwatch += Time.deltaTime);

        public float GetRunStopwatch() => runStopwatch;

        public void SetRunStopwatch(float t) => runStopwatch = t;

        // Each network user gets a player master and its body.
        void SetUpPlayers()
        {
            var prefab = MasterCatalog.FindMasterPrefab("PlayerMaster");
            for (int i = 0; i < NetworkUser.instancesList.Count; i++)
            {
                var master = Instantiate(prefab, Vector3.zero, Quaternion.identity).GetComponent<CharacterMaster>();
                master.teamIndex = TeamIndex.Player;
                var player = master.gameObject.AddComponent<PlayerCharacterMasterController>();
                player.networkUser = NetworkUser.instancesList[i];
                player.networkUser.masterController = player;
                // Bodies are placed at x = 0, 2, 4 and so on in user order, not at the stage's
                // spawn points as in the game.
                master.SpawnBody(master.bodyPrefab, new Vector3(i * 2f, 0f, 0f), Quaternion.identity);
            }
        }
    }

    public class NetworkUser : MonoBehaviour
    {
        static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public static IReadOnlyList<NetworkUser> instancesList => instances;

        public PlayerCharacterMasterController masterController;
        public string userName;

        void Awake()
        {
            // The user name here is the GameObject's name, while the game takes it from the
            // player's platform account.
            userName = gameObject.name;
            instances.Add(this);
        }

        void OnDestroy() => instances.Remove(this);
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static IReadOnlyList<PlayerCharacterMasterController> instances => instancesList;

        public CharacterMaster master;
        public NetworkUser networkUser;

        public CharacterBody body => master.GetBody();

        void Awake()
        {
            master = GetComponent<CharacterMaster>();
            instancesList.Add(this);
        }

        void OnDestroy() => instancesList.Remove(this);
    }

    public class CharacterMaster : MonoBehaviour
    {
        static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static IReadOnlyList<CharacterMaster> readOnlyInstancesList => instancesList;

        public GameObject bodyPrefab;
        public Inventory inventory;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public float luck;
        CharacterBody body;

        void Awake()
        {
            inventory = GetComponent<Inventory>();
            instancesList.Add(this);
        }

        void OnDestroy() => instancesList.Remove(this);

        public CharacterBody GetBody() => body ? body : null;

        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public CharacterBody SpawnBody(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            body = Instantiate(prefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.inventory = inventory;
            body.teamComponent.teamIndex = teamIndex;
            body.OnInventoryChanged();
            body.healthComponent.health = body.maxHealth;
            body.healthComponent.shield = body.maxShield;
            return body;
        }

        public bool IsDeadAndOutOfLivesServer() => !body || !body.healthComponent.alive;

        // A new body where the old one fell.
        public void RespawnExtraLife() => On.Chain.Run(On.RoR2.CharacterMaster.RespawnExtraLife, this, self =>
        {
            var position = self.body ? self.body.transform.position : Vector3.zero;
            if (self.body)
            {
                Destroy(self.body.gameObject);
            }
            self.SpawnBody(self.bodyPrefab, position, Quaternion.identity);
        });
    }

    public class Inventory : MonoBehaviour
    {
        Dictionary<ItemIndex, int> itemStacks;
        public List<ItemIndex> itemAcquisitionOrder;
        EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;

        void Awake()
        {
            itemStacks = new Dictionary<ItemIndex, int>();
            itemAcquisitionOrder = new List<ItemIndex>();
        }

        public int GetItemCount(ItemIndex itemIndex) => itemStacks.TryGetValue(itemIndex, out var count) ? count : 0;

        public int GetItemCount(ItemDef itemDef) => itemDef ? GetItemCount(itemDef.itemIndex) : 0;

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            if (count <= 0 || itemIndex == ItemIndex.None)
            {
                return;
            }
            if (GetItemCount(itemIndex) == 0)
            {
                itemAcquisitionOrder.Add(itemIndex);
            }
            itemStacks[itemIndex] = GetItemCount(itemIndex) + count;
            Changed();
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            int have = GetItemCount(itemIndex);
            count = Math.Min(count, have);
            if (count <= 0)
            {
                return;
            }
            itemStacks[itemIndex] = have - count;
            if (have == count)
            {
                itemAcquisitionOrder.Remove(itemIndex);
            }
            Changed();
        }

        public void RemoveItem(ItemDef itemDef, int count = 1) => RemoveItem(itemDef.itemIndex, count);

        public EquipmentIndex GetEquipmentIndex() => currentEquipmentIndex;

        public void SetEquipmentIndex(EquipmentIndex equipmentIndex)
        {
            currentEquipmentIndex = equipmentIndex;
            Changed();
        }

        void Changed()
        {
            var master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            if (body)
            {
                body.OnInventoryChanged();
            }
        }
    }

    // The game's console: commands are recorded and printed, not executed.
    public class Console
    {
        public static Console instance { get; } = new Console();

        public static readonly List<string> submitted = new List<string>();

        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            submitted.Add(cmd);
            System.Console.WriteLine("Console: " + cmd);
        }
    }

    public static class Chat
    {
        public static readonly List<string> messages = new List<string>();

        public static void AddMessage(string message)
        {
            messages.Add(message);
            System.Console.WriteLine("Chat: " + message);
        }
    }
}
